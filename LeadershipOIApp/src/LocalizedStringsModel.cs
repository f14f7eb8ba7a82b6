/*
 * Versioned set of localized strings with PelsaraModel status checking: each string has a key,
 * group and type, plus one value record per locale carrying AutoText, ManualText and Value fields.
 */
using System.Collections.Generic;

namespace LeadershipOIApp
{
    public class LocalizedStringsModel : PelsaraModel
    {
        public string Version { set; get; }
        public List<L10NStringModel> LocalizedStrings { get; set; }
    }

    public class L10NStringModel
    {
        public long Id { get; set; }
        public string Key { get; set; }
        public long GroupId { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Left null unless the payload or the caller sets it.
        /// </summary>
        public IEnumerable<L10NStringValueModel> StringValues { get; set; }
    }

    public class L10NStringValueModel
    {
        public long Id { get; set; }
        public long StringId { get; set; }
        public string LocaleCode { get; set; }
        public string AutoText { get; set; }
        public string ManualText { get; set; }
        public string Value { get; set; }
    }
}

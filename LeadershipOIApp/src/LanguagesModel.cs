/*
 * Versioned list of languages, with PelsaraModel status and error checking.
 */
using System.Collections.Generic;

namespace LeadershipOIApp
{
    public class LanguagesModel : PelsaraModel
    {
        public string Version { set; get; }
        public List<LanguageModel> Languages { get; set; }
    }
}

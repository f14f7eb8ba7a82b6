using System.Collections.Generic;
using LeadershipOIApp.WebServices.Models;

namespace LeadershipOIApp
{
    public class Keyword
    {
        public int Id { get; set; }

        public string Label { get; set; }

        public string DetailSheet { get; set; }

        public int OrderObject { get; set; }

        /// <summary>
        /// List of child prefills that this Keyword should hold.
        /// </summary>
        public virtual ICollection<Prefill> Prefills { get; set; }
    }
}

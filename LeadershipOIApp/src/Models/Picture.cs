/*
 * Picture record with an identifier, capture time and a content-present flag.
 */
using System;

namespace LeadershipOIApp.Models
{
    public class Picture
    {
        public Guid Id { get; set; }
        public DateTime Taken { get; set; }
        public bool HasContent { get; set; }
    }
}

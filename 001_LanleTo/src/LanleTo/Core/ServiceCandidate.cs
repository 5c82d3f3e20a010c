/*
 * Holds a service's name, URL and tags, with Tags starting as an empty list.
 */
using System.Collections.Generic;

namespace LanleTo.Core
{
    public class ServiceCandidate
    {
        public string Name;
        public string URL;
        public List<string> Tags = new List<string>();
    }
}

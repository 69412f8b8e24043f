/*
 * Holds a name, description, icon URI and type string as plain settable properties.
 */
using System;

namespace BestGoogleReader
{
    public class Data
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string IconUri { get; set; }
        public string Type { get; set; }
    }
}

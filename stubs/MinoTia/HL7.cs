// Stand-in for the MinoTia HL7 data types (not served): the instance identifier and the coded
// value, with the members the program uses.
using System.Collections.Generic;

namespace MinoTia.HL7.ITS
{
    /// <summary>Instance identifier: a root (the naming domain) and an extension (the id in it).</summary>
    public class II
    {
        public II()
        {
        }

        public II(string root, string extension)
        {
            this.root = root;
            this.extension = extension;
        }

        public string root { get; set; }
        public string extension { get; set; }
    }

    /// <summary>Coded value of a vocabulary.</summary>
    public class CD
    {
        public string code { get; set; }
        public string codeSystem { get; set; }
        public string codeSystemName { get; set; }
        public string displayName { get; set; }
    }

    public class CDList : List<CD>
    {
    }
}

// Stand-in for the MinoTia HL7 data types (not served): the instance identifier, the coded value,
// the address, text and telecom types and the vocabulary concepts, with the members the program uses.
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

    /// <summary>A concept with its properties (for example an unavailable reason with its type).</summary>
    public class CDWithProperties : CD
    {
        public CDWithProperties()
        {
            Properties = new List<MinoTia.EVS.CTSMAPI.ConceptProperty>();
        }

        public CDWithProperties(string code, string codeSystem, string codeSystemName, string codeSystemVersion, string displayName, string originalText, CD qualifier, CD translation, List<MinoTia.EVS.CTSMAPI.ConceptProperty> properties)
        {
            this.code = code;
            this.codeSystem = codeSystem;
            this.codeSystemName = codeSystemName;
            this.displayName = displayName;
            Properties = properties ?? new List<MinoTia.EVS.CTSMAPI.ConceptProperty>();
        }

        public List<MinoTia.EVS.CTSMAPI.ConceptProperty> Properties { get; set; }
    }

    /// <summary>Binary data as text (an image's base64 bytes, for example).</summary>
    public class BIN
    {
        public string text { get; set; }
    }

    /// <summary>Character string.</summary>
    public class ST : BIN
    {
        public ST()
        {
        }

        public ST(string text)
        {
            this.text = text;
        }
    }

    /// <summary>Telecommunication address: a phone number or an e-mail address.</summary>
    public class TEL
    {
        public string value { get; set; }
    }

    /// <summary>Postal address.</summary>
    public class AD
    {
        public string streetName { get; set; }
        public string city { get; set; }
        public string county { get; set; }
        public string postalCode { get; set; }
    }
}

namespace MinoTia.EVS.CTSMAPI
{
    using MinoTia.HL7.ITS;

    /// <summary>A named property of a concept.</summary>
    public class ConceptProperty
    {
        public ConceptProperty()
        {
        }

        public ConceptProperty(ST propertyName, ST propertyValue, ST language, ST mimeType, object qualifiers)
        {
            PropertyName = propertyName;
            PropertyValue = propertyValue;
        }

        public ST PropertyName { get; set; }
        public ST PropertyValue { get; set; }
    }
}

/*
 * Two serializable data templates: ClientEnumTemplate holds an enum name and a list of its field
 * names as strings, and ClientEnumFieldTemplate holds a field name with an integer enumFields
 * value. Each has a ToString that prints its fields.
 */
using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.template;

namespace com.garrarel.mobs.module.clientenum.template
{
	[Serializable]
	public class ClientEnumFieldTemplate : Template
    {
        public string fieldName;
        public int enumFields;

        public override string ToString()
        {
            return "[ClientEnumFieldTemplate fieldName=\"" + fieldName + "\", enumFields=\"" + enumFields + "\"]";
        }
    }
    [Serializable]
    public class ClientEnumTemplate : Template
    {
        public string enumName;
        public List<string> enumFields;
       
        public override string ToString()
        {
            return "[ClientEnumTemplate enumName=\"" + enumName + "\", enumFields=\"" + enumFields + "\"]";
        }
    }
}

/*
 * A single vocabulary and term pair with public, freely writable fields, plus the case-insensitive
 * comparison and vocabulary:term text form that TagCollection relies on.
 */
using System;

namespace com.quararex.types
{
    public class TagLink
    {
        public String vocabulary;
        public String vocabularyTerm;

        public TagLink()
        {
            
        }

        public TagLink(String vocabulary, String term)
        {
            this.vocabulary = vocabulary;
            this.vocabularyTerm = term;
        }

        /// <summary>
        /// Named equals in lower case, so it does not override object.Equals: List methods such as
        /// Contains or Remove still compare references, and TagCollection calls this method itself.
        /// Both fields compare ignoring case, and a null field equals only null. For example,
        /// ("Site","North") equals ("site","north"), while (null,"x") never equals ("a","x").
        /// </summary>
        public bool equals(Object value)
        {
            if (value == null)
            {
                return false;
            }
            if (!(value is TagLink))
            {
                return false;
            }
            TagLink _value = (TagLink)value;
            if (_value.vocabulary == null)
            {
                if (vocabulary == null)
                {
                    if (_value.vocabularyTerm == null)
                    {
                        if (vocabularyTerm == null)
                        {
                            return true;
                        }
                        return false;
                    }
                    return (String.Compare(_value.vocabularyTerm, vocabularyTerm, true) == 0);
                }
                return false;
            }
            if (vocabulary != null)
            {
                if (String.Compare(_value.vocabulary, vocabulary, true) != 0)
                {
                    return false;
                }
                if (_value.vocabularyTerm == null)
                {
                    if (vocabularyTerm == null)
                    {
                        return true;
                    }
                    return false;
                }
                return (String.Compare(_value.vocabularyTerm, vocabularyTerm, true) == 0);
            }
            return false;
        }

        public bool equals(String vocabularyName, String vocabularyTermName)
        {
            TagLink _value = new TagLink(vocabularyName, vocabularyTermName);
            return equals(_value);
        }

        /// <summary>
        /// The field names match the JSON keys used by TagCollection.toJSON.
        /// </summary>
        public com.quararex.types.collections.ValueCollection toValueCollection()
        {
            com.quararex.types.collections.ValueCollection vc = new com.quararex.types.collections.ValueCollection();
            vc.Add("vocabulary", new com.quararex.types.primitives.StringPrimitive(vocabulary));
            vc.Add("vocabularyTerm", new com.quararex.types.primitives.StringPrimitive(vocabularyTerm));
            return vc;
        }


        public override String ToString()
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder(vocabulary);
            result.Append(":");
            result.Append(vocabularyTerm);
            return result.ToString();
        }

        public static TagLink fromString(String tag)
        {
            // Splits at the first colon only, so "a:b:c" gives vocabulary "a" and term "b:c"; both
            // parts are trimmed.
            String[] attributes = tag.Split(":".ToCharArray(),2);
            if (attributes.Length == 1)
            {
                if (tag.Contains(":"))
                {
                    return new TagLink(attributes[0].Trim(), "???");
                }
                else
                {
                    // A string without any colon, including an empty one, is rejected with a plain
                    // Exception.
                    throw new System.Exception("Invalid Tag Link");
                }
            }
            else
            {
                return new TagLink(attributes[0].Trim(), attributes[1].Trim());
            }
        }
    }

}

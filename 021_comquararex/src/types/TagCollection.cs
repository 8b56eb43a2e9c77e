/*
 * Holds an ordered list of vocabulary:term tag links and converts it to and from three forms: a
 * ';'-joined string, an XML attribute, and a JSON array of objects with vocabulary and
 * vocabularyTerm keys. Lookups, adds and removes go through indexOf, which relies on
 * TagLink.equals, so duplicates are found ignoring case in both parts. The add and merge methods
 * skip links already present, but fromString, fromJSON and plain List.Add do not, so the
 * collection can hold duplicates depending on how it was filled. matches is the filtering test,
 * and compareTo and areEquivalent both reduce to it. In matches, every requested tag must be
 * covered by a link here, and a link whose term is "*" covers any term of its vocabulary.
 */
using System;
using System.Collections.Generic;
using System.Text;
using com.quararex.common.utils;
using com.quararex.types.collections;

using System.Xml;
using Newtonsoft.Json.Linq;
using com.quararex.types.primitives;

namespace com.quararex.types
{
	public class TagCollection : List<TagLink>, ICloneable
	{
		public static TagCollection fromString(String serializedTags)
		{
			TagCollection taglist = new TagCollection();
			// Input that the isNonEmpty check refuses gives an empty collection rather than an
			// error.
			if (StringUtilities.isNonEmpty(serializedTags))
			{
				// Splits on every ';' and trims each piece. An empty piece, such as the blank
				// after a trailing "; ", reaches TagLink.fromString, which throws because it has
				// no colon.
				String[] rawTags = serializedTags.Split(";".ToCharArray());
				for (int count = 0; count < rawTags.Length; count++)
				{
					taglist.Add(TagLink.fromString(rawTags[count].Trim()));
				}
			}
			return taglist;
		}

		public bool contains(TagLink tagLink)
		{
			return indexOf(tagLink) >= 0;
		}

		/// <summary>
		/// Linear scan using TagLink.equals, so "Site:North" is found when "site:north" is stored.
		/// Returns the position of the first match, or -1.
		/// </summary>
		public int indexOf(TagLink tagLink)
		{
			for (int index = 0; index < Count; index++)
			{
				if (this[index].equals(tagLink))
				{
					return index;
				}
			}
			return -1;
		}

		public bool ContainsTerm(string vocabularyName, string vocabularyTerm)
		{
			return this.contains(new TagLink(vocabularyName, vocabularyTerm));
		}

		/// <summary>
		/// Returns the term of the first link in list order for that vocabulary, or null. The
		/// vocabulary must match exactly here, unlike GetTerms, which ignores case.
		/// </summary>
		public string GetTerm(string vocabularyName)
		{
			foreach (TagLink tag in this)
			{
				if (tag.vocabulary.Equals(vocabularyName))
				{
					return tag.vocabularyTerm;
				}
			}
			return null;
		}

        /// <summary>
        /// Collects every term of the vocabulary in list order, repeats included, comparing the
        /// name ignoring case. An unknown vocabulary gives an empty list, not null.
        /// </summary>
        public ScriptFriendlyArrayList<string> GetTerms(string vocabularyName)
        {
            ScriptFriendlyArrayList<string> list = new ScriptFriendlyArrayList<string>();
            foreach (TagLink tag in this)
            {
                if (String.Compare(tag.vocabulary, vocabularyName, true) == 0)
                {
                    list.Add(tag.vocabularyTerm);
                }
            }
            return list;
        }

		/// <summary>
		/// Because contains checks the growing list, a link repeated inside tags is added only
		/// once.
		/// </summary>
		public void MergeTags(TagCollection tags)
		{
			foreach (TagLink tag in tags)
			{
				if (!this.contains(tag))
				{
					Add(tag);
                }
            }
        }

		public void AddTag(string vocabulary, string vocabularyTerm)
		{
			if (!this.ContainsTerm(vocabulary, vocabularyTerm))
			{
				Add(new TagLink(vocabulary, vocabularyTerm));
			}
		}

		/// <summary>
		/// A JSON object lacking either key is ignored. Each value is turned to text with ToString,
		/// so a numeric term such as 5 becomes "5".
		/// </summary>
		public void AddTag(JObject tagLink)
		{
			JValue vocabularyToken = (JValue)tagLink.GetValue("vocabulary");
			JValue vocabularyTermToken = (JValue)tagLink.GetValue("vocabularyTerm");
			if ((vocabularyToken != null) && (vocabularyTermToken != null))
			{
				string vocab = vocabularyToken.Value.ToString();
				string term = vocabularyTermToken.Value.ToString();
				AddTag(vocab, term);
			}
		}

		/// <summary>
		/// Only the first equal link is removed; a duplicate further along stays.
		/// </summary>
		public void removeTag(TagLink tag)
		{
			int location = indexOf(tag);
			if (location >= 0)
			{
				RemoveAt(location);
			}
		}

		public void RemoveTag(string vocabulary, string vocabularyTerm)
		{
			int location = indexOf(new TagLink(vocabulary, vocabularyTerm));
			if (location >= 0)
			{
				RemoveAt(location);
			}
		}

		public void RemoveTag(JObject tagLink)
		{
			JValue vocabularyToken = (JValue)tagLink.GetValue("vocabulary");
			JValue vocabularyTermToken = (JValue)tagLink.GetValue("vocabularyTerm");
			if ((vocabularyToken != null) && (vocabularyTermToken != null))
			{
				string vocab = vocabularyToken.Value.ToString();
				string term = vocabularyTermToken.Value.ToString();
				RemoveTag(vocab, term);
			}
		}

		public void addTag(TagLink newTag)
		{
			if (!contains(newTag))
			{
				Add(newTag);
			}
		}

		/// <summary>
		/// Same effect as MergeTags: links already here, or repeated in newTags, are added once.
		/// </summary>
		public void addTags(TagCollection newTags)
		{
			foreach (TagLink tag in newTags)
			{
				if (!contains(tag))
				{
					Add(tag);
				}
			}
		}

		public int getLength()
		{
			return Count;
		}

		/// <summary>
		/// Writes links as vocabulary:term joined by ';' with nothing after the last, e.g.
		/// site:north;kind:pump, which fromString reads back.
		/// </summary>
		public override string ToString()
		{
			StringBuilder buffer = new StringBuilder();
			bool start = true;
			foreach (TagLink cur in this)
			{
				if (!start)
				{
					buffer.Append(";");
				}
				else
				{
					start = false;
				}
				buffer.Append(cur.ToString());
			}
			return buffer.ToString();
		}

		/// <summary>
		/// Answers whether this collection covers tagsToCompare, comparing vocabulary and term
		/// ignoring case; only a "*" term on this side acts as a wildcard. Example: with this =
		/// {site:*, kind:pump}, {site:north} matches through the wildcard and {kind:valve} does
		/// not. A null or empty argument always matches.
		/// </summary>
		public bool matches(TagCollection tagsToCompare)
		{
			// If the incoming tags is empty or null then assume a match
			if (tagsToCompare == null)
			{
				return true;
			}
			if (tagsToCompare.Count == 0)
			{
				return true;
			}
			// Verify that all of the provided tags exist in our tag list
			foreach (TagLink myTag in tagsToCompare)
			{
				// First pass: each requested tag needs a link here with the same vocabulary and an
				// equal or "*" term. The first miss returns false.
				bool foundMatch = false;
				foreach (TagLink curTag in this)
				{
					if (String.Compare(curTag.vocabulary, myTag.vocabulary, true) == 0)
					{
						if ((String.Compare(curTag.vocabularyTerm, myTag.vocabularyTerm, true) == 0) || curTag.vocabularyTerm.Equals("*"))
						{
							foundMatch = true;
							break;
						}
					}
				}
				if (!foundMatch)
				{
					return false;
				}
			}
			// Chooses the second pass. It stays true unless two requested tags share a vocabulary
			// name, compared exactly by the HashSet. Example: {site:north, site:south} gives one
			// name for two tags, so the grouped pass runs.
			bool containsOneTerm = true;
			if (tagsToCompare.Count > 1)
			{
				//check to see if there are two terms in the same vocab
				HashSet<string> vocabSet = new HashSet<string>();
				foreach (TagLink myTag in tagsToCompare)
				{
					if (!vocabSet.Contains(myTag.vocabulary))
					{
						vocabSet.Add(myTag.vocabulary);
					}
				}
				if (vocabSet.Count != tagsToCompare.Count)
				{
					containsOneTerm = false;
				}
			}
			
			// Per-tag pass, same test as the first pass: every requested tag must be covered.
			if (containsOneTerm)
			{
				// Verify that all tags sent in are included in this list
				foreach (TagLink curTag in tagsToCompare)
				{
					bool foundMatch = false;
					foreach (TagLink myTag in this)
					{
						if (myTag.vocabulary.Equals(curTag.vocabulary, StringComparison.InvariantCultureIgnoreCase))
						{
							if ((myTag.vocabularyTerm.Equals(curTag.vocabularyTerm, StringComparison.InvariantCultureIgnoreCase)) || "*".Equals(myTag.vocabularyTerm))
							{
								//found a match, move on to next tag
								foundMatch = true;
								break;
							}
						}
					}
					if (!foundMatch)
					{
						return false;
					}
				}
			}
			else //contains more than one term for a vocab
			{
				// Verify that all the "requested" vocabularies are in this list
				//group the incoming list by vocab
				Dictionary<String, TagCollection> vocabTags = new Dictionary<String, TagCollection>();
				// Groups requested tags by exact vocabulary name. In this pass a group passes when
				// any one of its terms is covered, e.g. {site:north, site:south} passes here if
				// this holds site:south.
				foreach (TagLink tag in tagsToCompare)
				{
					TagCollection tags = null;
					vocabTags.TryGetValue(tag.vocabulary, out tags);
					if (tags == null)
					{
						tags = new TagCollection();
						vocabTags.Add(tag.vocabulary, tags);
					}
					tags.Add(tag);
				}
				foreach (TagCollection vocabTag in vocabTags.Values)
				{
					bool foundForVocab = false;
					foreach (TagLink curTag in vocabTag)
					{
						foreach (TagLink myTag in this)
						{
							if (myTag.vocabulary.Equals(curTag.vocabulary, StringComparison.InvariantCultureIgnoreCase))
							{
								if ((myTag.vocabularyTerm.Equals(curTag.vocabularyTerm, StringComparison.InvariantCultureIgnoreCase)) || "*".Equals(myTag.vocabularyTerm))
								{
									//found a match, move on to next tag
									foundForVocab = true;
									break;
								}
							}
						}
					}

					if (!foundForVocab)
					{
						return false;
					}
				}
			}

			// Made here, means that we have a match
			return true;
		}

		/// <summary>
		/// Returns 0 when matches holds and -1 otherwise, never a positive value, so it gives no
		/// ordering.
		/// </summary>
		public int compareTo(TagCollection tags)
		{
			// We need to do the comparison on the term as well as the vocabulary
			if (matches(tags))
			{
				return 0;
			}
			else
			{
				return -1;
			}
		}

		///
		/// Returns a new collection holding copies of the links
		/// 
		public Object Clone()
		{
			// Each link is rebuilt from its two fields, so editing a copy's fields leaves this
			// collection's links unchanged.
			TagCollection copy = new TagCollection();
			foreach (TagLink link in this) copy.Add(new TagLink(link.vocabulary, link.vocabularyTerm));
			return copy;
		}

		///
		/// Used to see if two collections are equivalent
		/// 
		public static bool areEquivalent(TagCollection t1, TagCollection t2)
		{
			// Two nulls are equivalent and a single null is not. Otherwise the test is
			// t1.matches(t2), which only asks that t1 cover t2, so swapping the arguments can
			// change the answer.
			if (t1 == null)
			{
				if (t2 == null)
				{
					return true;
				}
				return false;
			}
			if (t2 == null)
			{
				return false;
			}
			return t1.matches(t2);
		}

		public static TagCollection fromXML(XmlElement element)
		{
			// Reads the ';'-joined form that toXML stores in the tags attribute.
			return TagCollection.fromString(element.GetAttribute("tags"));
		}

		public XmlElement toXML(XmlDocument doc, String name)
		{
			XmlElement results = doc.CreateElement(name);
			results.SetAttribute("tags", this.ToString());
			return results;
		}

		/// <summary>
		/// Unlike AddTag(JObject), this neither skips duplicates nor tolerates a missing key. Each
		/// element must be an object holding both keys, otherwise a cast or a null value access
		/// throws.
		/// </summary>
		public static TagCollection fromJSON(JArray jsonArray)
		{
			TagCollection results = new TagCollection();
			if ((jsonArray == null))
			{
				return results;
			}
			int max = jsonArray.Count;
			for (int i = 0; (i < max); i++)
			{
				JObject tagLink = (JObject) jsonArray[i];
				TagLink tag = new TagLink();
				tag.vocabulary = ((JValue) tagLink.GetValue("vocabulary")).Value.ToString();
				tag.vocabularyTerm = ((JValue) tagLink.GetValue("vocabularyTerm")).Value.ToString();
				results.Add(tag);
			}
			return results;
		}

		/// <summary>
		/// Builds the array shape that fromJSON and the JObject overloads of AddTag and RemoveTag
		/// read.
		/// </summary>
		public JArray toJSON()
		{
            JArray results = JSONUtilities.createJSONArray();
			foreach (TagLink tag in this)
			{
                JObject tagLink = JSONUtilities.createJSON();
				tagLink.Add("vocabulary", tag.vocabulary);
				tagLink.Add("vocabularyTerm", tag.vocabularyTerm);
				results.Add(tagLink);
			}
			return results;
		}
	}
}

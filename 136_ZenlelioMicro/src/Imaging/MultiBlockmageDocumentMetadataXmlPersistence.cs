/*
 * Reads and writes the XML form of multi-block image metadata: a list of document paths, and a
 * Grouping element holding the grouping kinds. LoadGroupingFromXml checks the AcquisitionBlocks,
 * TotalT, MergedTotalT and MultiCarrierLoops children in that order and appends a grouping for
 * each one found. Write walks md.Groupings and emits the matching element for each grouping. It
 * writes the first two kinds inline, hands merged and loop groupings to their own WriteToXml, and
 * serializes any other IXWritable grouping generically. Block ids and T sizes are stored as
 * space-separated integers.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Xml;


namespace Zenlelio.Micro.Imaging
{
    using DisallowNullAttribute = System.Diagnostics.CodeAnalysis.DisallowNullAttribute;
    using MaybeNullAttribute = System.Diagnostics.CodeAnalysis.MaybeNullAttribute;

    static class MultiBlockmageDocumentMetadataXmlPersistence
    {
        /// <summary>
        /// Holds a single document path read from the Documents element.
        /// </summary>
        public class DocumentItems
        {
            public string Path { get; set; }
        }

        public static IEnumerable<DocumentItems> LoadDocumentsFromXml(IXStorage st)
        {
            IXStorage docsElement = st.OpenElement("Documents");

            var listOfDocuments = new List<DocumentItems>();
            // Each Document child's text becomes one path, in document order.
            IXStorage[] documentElements = docsElement.GetElements("Document");
            foreach (IXStorage documentElement in documentElements)
            {
                var documentItem = new DocumentItems();
                documentItem.Path = documentElement.Value;

                listOfDocuments.Add(documentItem);
            }
            return listOfDocuments;
        }

        /// <summary>
        /// Returns empty metadata when the Grouping element is missing or empty.
        /// </summary>
        public static MultiBlockImageDocumentMetadata LoadGroupingFromXml(IXStorage st)
        {
            MultiBlockImageDocumentMetadata multiBlockData = new MultiBlockImageDocumentMetadata();

            IXStorage groupingElement = st.OpenElement("Grouping");
            if (groupingElement is object && !groupingElement.IsEmpty)
            {

                // Acquisition blocks   
                IXStorage subGroupElementAcqBlocks = groupingElement.OpenElement("AcquisitionBlocks");
                if (subGroupElementAcqBlocks is object && !subGroupElementAcqBlocks.IsEmpty)
                {
                    var groupingWithAcqBlocks = new MultiBlockGroupingAcquisitionBlocks();

                    IXStorage[] acqBlockElements = subGroupElementAcqBlocks.GetElements("AcquisitionBlock");
                    foreach (IXStorage acqBlockElement in acqBlockElements)
                    {
                        var acqBlock = new MultiBlockGroupingAcquisitionBlock();
                        IXStorage elementDocKey = acqBlockElement.OpenElement("Document");


                        IXStorage elementBlockName = acqBlockElement.OpenElement("Name");
                        if (elementBlockName is object)
                        {
                            acqBlock.Name = elementBlockName.Value;
                        }
                        
                        IXStorage elementBlock = acqBlockElement.OpenElement("Blocks");
                        if(elementBlock is object)
                        {
                            // Splits on spaces and commas and keeps only tokens that parse as
                            // integers. For example, "1, 2,x" gives the tokens "1", "", "2", "x",
                            // which yield [1, 2].
                            string[] blocks = elementBlock.Value.Split(new char[] { ' ', ',' });
                            foreach(string block in blocks)
                            {
                                if(int.TryParse(block, out int result))
                                {
                                    acqBlock.BlocksInternal.Add(result);
                                }
                            }
                        }

                        // A block with no parsed ids is dropped. The grouping itself is added only
                        // if at least one block survives.
                        if (acqBlock.BlocksInternal.Count > 0)
                        {
                            groupingWithAcqBlocks.AcqBlocksInternal.Add(acqBlock);
                        }

                    }
                    if (groupingWithAcqBlocks.AcqBlocksInternal.Count > 0)
                    {
                        multiBlockData.GroupingsInternal.Add(groupingWithAcqBlocks);
                    }

                }
                //t-scan continuous stream
                IXStorage subGroupElementTSizes = groupingElement.OpenElement("TotalT");
                if (subGroupElementTSizes is object && !subGroupElementTSizes.IsEmpty)
                {
                    IXStorage elementTSizes = subGroupElementTSizes.OpenElement("TSizes");
                    if(elementTSizes is object)
                    {
                        var groupingWithTSizes = new MultiBlockGroupingTotalT();
                        // T sizes are split on spaces only. An empty value gives no sizes, but the
                        // grouping is still added with an empty list.
                        string[] tSizes = string.IsNullOrEmpty(elementTSizes.Value) ? Array.Empty<string>() : elementTSizes.Value.Split(new char[] { ' ' });
                        foreach (string tSize in tSizes)
                        {
                            // A token that is not an integer makes Convert.ToInt32 throw, ending
                            // the whole load.
                            int tSizeInt = Convert.ToInt32(tSize);
                            // AddT recomputes each start from the sizes, because only sizes are
                            // stored.
                            groupingWithTSizes.AddT(tSizeInt);
                        }
                        multiBlockData.GroupingsInternal.Add(groupingWithTSizes);

                    }
                }
                //continuous multi carrier T-scan
                IXStorage multiCarrierElemt = groupingElement.OpenElement("MergedTotalT");
                if(multiCarrierElemt is object && !multiCarrierElemt.IsEmpty)
                {
                    // Parsing of this element is left to MultiBlockGroupingMergedTotalT.
                    multiBlockData.GroupingsInternal.Add(MultiBlockGroupingMergedTotalT.LoadFromXml(multiCarrierElemt));
                }

                IXStorage multiCarrierLoopsElemt = groupingElement.GetElement("MultiCarrierLoops");
                if(multiCarrierLoopsElemt is object && !multiCarrierLoopsElemt.IsEmpty)
                {
                    multiBlockData.GroupingsInternal.Add(MultiBlockGroupingMultiCarrierLoops.LoadFromXml(multiCarrierLoopsElemt));
                }

            }

            return multiBlockData;
        }

        /// <summary>
        /// Wraps all groupings in one Grouping element, in the order md.Groupings yields them. The
        /// type tests run in sequence, so the first matching branch decides the format.
        /// </summary>
        public static void Write(IMultiBlockImageMetadata md, XmlWriter xmlWriter)
        {

            xmlWriter.WriteStartElement("Grouping");
            foreach (IMultiBlockGroupingBase mbGroupAbstract in md.Groupings)
            {
                if (mbGroupAbstract is IMultiBlockGroupingAcquisitionBlocks mbGroupAcqusitionBlock)
                {
                    xmlWriter.WriteStartElement("AcquisitionBlocks");

                    // One builder is reused for every block, and ListOfIntsToXmlArray clears it
                    // before each use.
                    var absIntSB = new StringBuilder();
                    foreach (IMultiBlockGroupingAcquisitionBlock acqBlock in mbGroupAcqusitionBlock.AcqBlocks)
                    {
                        xmlWriter.WriteStartElement("AcquisitionBlock");
                        xmlWriter.WriteStartElement("Name");
                        xmlWriter.WriteString(acqBlock.Name);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement("Blocks");
                        ListOfIntsToXmlArray(acqBlock.Blocks, absIntSB);
                        xmlWriter.WriteString(absIntSB.ToString());
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }
                else if (mbGroupAbstract is IMultiBlockGroupingTotalT mbGroupTotalT)
                {
                    xmlWriter.WriteStartElement("TotalT");
                    xmlWriter.WriteStartElement("TSizes");
                    var absIntSB = new StringBuilder();
                    // Only the sizes are written. Starts are rebuilt on load, so sizes 5, 3 are
                    // stored as "5 3" and come back with starts 0 and 5.
                    ListOfIntsToXmlArray(mbGroupTotalT.TotalTInformation.Select(x => x.SizeT), absIntSB);
                    xmlWriter.WriteString(absIntSB.ToString());
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                }
                else if (mbGroupAbstract is MultiBlockGroupingMergedTotalT multiStatusMultiCarrierTScan)
                {
                    multiStatusMultiCarrierTScan.WriteToXml(xmlWriter);
                }
                else if(mbGroupAbstract is MultiBlockGroupingMultiCarrierLoops mbCarrierLoops)
                {
                    mbCarrierLoops.WriteToXml(xmlWriter);
                }

                else
                {
                    // A grouping that is not an IXWritable becomes null through `as`, and the
                    // private Write then emits nothing for it. LoadGroupingFromXml reads only the
                    // four element names above.
                    MultiBlockmageDocumentMetadataXmlPersistence.Write(xmlWriter, mbGroupAbstract as IXWritable);
                }
            }
            xmlWriter.WriteEndElement();
        }


        /// <summary>
        /// Formats the values as space-separated text. For example, [3, 7, 12] becomes "3 7 12" and
        /// an empty list becomes "". The trailing space left by the loop is removed afterwards.
        /// </summary>
        public static void ListOfIntsToXmlArray(IEnumerable<int> list, StringBuilder stringBuilder)
        {
            stringBuilder.Clear();
            foreach (int i in list)
            {
                stringBuilder.AppendFormat("{0} ", i);
            }

            // Remove last white space
            int stringLength = stringBuilder.Length;
            if (stringLength > 0)
            {
                stringBuilder.Remove(stringLength - 1, 1);
            }
        }

        /// <summary>
        /// Builds a detached XElement named by GetXmlElementName, lets the grouping fill it through
        /// an XStorage wrapper, then copies it into the writer at the current position inside
        /// Grouping.
        /// </summary>
        private static void Write([DisallowNull] XmlWriter xmlWriter, [MaybeNull] IXWritable writable)
        {
            if (writable is object)
            {
                System.Xml.Linq.XElement writableXmlElement = new System.Xml.Linq.XElement(writable.GetXmlElementName());
                var xmlStorage = new XStorage(writableXmlElement);
                writable.SaveToXml(xmlStorage);

                writableXmlElement.WriteTo(xmlWriter);
            }
        }
    }
}

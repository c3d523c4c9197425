/*
 * Converts page-extraction models to and from XML. Element definitions are written as nested
 * anchor, step and parse markup by WriteAnchor, writeSteps and writeParseElement. readElement
 * reads them back and calls readParseDelimiters and readAnchor recursively, so delimiters and
 * anchors can themselves hold delimiters and anchors. A recorded navigation path is stored as a
 * pre_path list of legs by writePrePath and rebuilt into a RecordedPath by readPrePath.
 * writeValues writes a snapshot file with the version, a timestamp, the URLs and each element's
 * extracted values.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Reflection;

using GalroNex.Common;

namespace PageExport
{

public partial class PageXmlSerializer  
{
   /// <summary>
   /// Element names of the XML format, shared by the writers and the readers. Because readers look
   /// nodes up by these same strings, changing a value here stops files written with the old name
   /// from being read.
   /// </summary>
   const string UrlTag="url";
   const string DocTag="doc";
   const string ElementsTag="elements";
   const string ElementTag="element";
   const string StepTag="step";
   const string TagNameTag="tag";
   const string SeqNoTag="seqno";
   const string TextTag="text";
   const string ImageSrcTag="image_src";
   const string ChildrenTag="children";
   const string ChildTag="child";
   const string SecondTag="second";
   const string MultipleTag="multiple";
   const string ParseTag="parse";
   const string StartTag="start";
   const string EndTag="end";
   const string GroupTag="groupa";
   const string AnchorTag="anchor";
   const string SnapshotTag="snapshot";
   const string TimestampTag="timestamp";
   const string ValueTag="value";
   const string NavigationTag="navigation";
   const string NavigationFilterTag="navigation_filter";
    const string VersionTag = "version";
   const string PageTag="page";
   const string PageNoTag="pageno";
   const string MaxPagesTag="maxpages";

   const string PrePathTag="pre_path";
   const string LegTag="leg";
   const string LegUrlTag="leg_url";
   const string LegHeadersTag="leg_headers";
   const string LegPostDataTag="leg_postdata";
   const string LegInputTag="leg_input";
   const string LegSubmitNameTag="leg_submit_name";
   const string LegSubmitHtmlTag="leg_submit_html";

   const string NoTag="no";

   const string VariantTag="variant";
   const string NameAttr="name";
   const string TypeAttr="type";
   const string ValAttr="val";

   /// <summary>
   /// Values of the type attribute. readElement picks the element class from IMAGE, TEXT and LINK;
   /// any other or absent value, FIELD included, yields a plain PageElement.
   /// </summary>
   const string FieldType="FIELD";
   const string ImageType="IMAGE";
   const string TextType="TEXT";
   const string LinkType="LINK";
   /// <summary>
   /// Writes an anchor with its type and content, followed by its steps. The type test compares the
   /// exact runtime class name, so only PageTextElement and PageImageElement get a type attribute
   /// and content. Any other class, including a subclass of those two, is written with steps alone.
   /// </summary>
   static void WriteAnchor(XmlTextWriter writer,PageElement anchorElement)
   {
      writer.WriteStartElement(PageXmlSerializer.AnchorTag);
         if (anchorElement.GetType().Name =="PageTextElement")
         {
            writer.WriteAttributeString(PageXmlSerializer.TypeAttr,PageXmlSerializer.TextType);
            writer.WriteStartElement(PageXmlSerializer.TextTag);
               writer.WriteCData(((PageTextElement)anchorElement).text);
            writer.WriteEndElement();
         }
         else
         {
            if (anchorElement.GetType().Name =="PageImageElement")
            {
               writer.WriteAttributeString(PageXmlSerializer.TypeAttr,PageXmlSerializer.ImageType);
               writer.WriteStartElement(PageXmlSerializer.ImageSrcTag);
                  writer.WriteCData(((PageImageElement)anchorElement).imageSrc);
               writer.WriteEndElement();
            }
         }
         writeSteps(writer,anchorElement);
      writer.WriteEndElement();
   }

   /// <summary>
   /// Writes one step element per step, in collection order. An empty tag is left out rather than
   /// written empty, and readElement turns a missing tag back into an empty string. So a step with
   /// tag "" and seqno 3 reads back the same.
   /// </summary>
   static void writeSteps(XmlTextWriter writer,PageElement element)
   {
      StepCollection steps=element.steps;
      for (int i=0; i<steps.Count; i++)
      {
         PageStep step=steps[i];
         writer.WriteStartElement(PageXmlSerializer.StepTag);
            if (step.tag.Length!=0)
            {
               writer.WriteElementString(PageXmlSerializer.TagNameTag,step.tag);
            }
            // readElement parses this with XmlConvert.ToInt16, so the number must lie within the
            // 16-bit signed range to load again.
            writer.WriteElementString(PageXmlSerializer.SeqNoTag,XmlConvert.ToString(step.oneUpSeqno));
         writer.WriteEndElement();
      }
   }

   /// <summary>
   /// Slot 0 of parseDelimiters is written as start and slot 1 as end. A null slot is skipped, so a
   /// parse element may hold neither, one or both. The parse element is written even when both
   /// slots are null, and readParseDelimiters sets isParse from its presence alone.
   /// </summary>
   static protected void writeParseElement(XmlTextWriter writer,PageElement parseElement)
   {
      writer.WriteStartElement(PageXmlSerializer.ParseTag);
         if (parseElement.parseDelimiters[0]!=null)
         {
            PageElement parse1=parseElement.parseDelimiters[0];
            writeParseDelimiter(writer,PageXmlSerializer.StartTag,parse1);
         }
         if (parseElement.parseDelimiters[1]!=null)
         {
            PageElement parse2=parseElement.parseDelimiters[1];
            writeParseDelimiter(writer,PageXmlSerializer.EndTag,parse2);
         }
      writer.WriteEndElement();
   }

   /// <summary>
   /// Unlike an anchor, a delimiter carries its name attribute. When it is not exactly a
   /// PageTextElement it is written as steps only, with no type attribute, so readElement rebuilds
   /// it as a plain PageElement.
   /// </summary>
   static protected void writeParseDelimiter(XmlTextWriter writer,string tag,PageElement delim)
   {
      writer.WriteStartElement(tag);
         writer.WriteAttributeString(PageXmlSerializer.NameAttr,delim.name);
         if (delim.GetType().Name =="PageTextElement")
         {
            writer.WriteAttributeString(PageXmlSerializer.TypeAttr,PageXmlSerializer.TextType);
            writer.WriteStartElement(PageXmlSerializer.TextTag);
               writer.WriteCData(((PageTextElement)delim).text);
            writer.WriteEndElement();
         }
         else
         {
            writeSteps(writer,delim);
         }
      writer.WriteEndElement();
   }

   /// <summary>
   /// Rebuilds one element from a node in the formats written above. The type attribute picks the
   /// class: IMAGE and TEXT take their content from the image_src or text child, LINK gives a
   /// PageLinkElement, and anything else gives a plain PageElement. Steps are appended in document
   /// order. Only non-image, non-text elements go on to read nested parse delimiters and an anchor,
   /// each through a recursive call back into this method.
   /// </summary>
   static protected PageElement readElement(XmlNode elementNode)
   {
      PageElement element=null;
      XmlAttribute typeAttr=(XmlAttribute)elementNode.Attributes.GetNamedItem(PageXmlSerializer.TypeAttr);
      bool isImageType=false;
      bool isTextType=false;
      bool isLinkType=false;
      if (typeAttr!=null) {
         if (typeAttr.InnerText==PageXmlSerializer.ImageType)
         {
         isImageType=true;
      }
         else
         {
            if (typeAttr.InnerText==PageXmlSerializer.TextType)
            {
               isTextType=true;
            }
            else
            {
               if (typeAttr.InnerText==PageXmlSerializer.LinkType)
               {
                  isLinkType=true;
               }
            }
         }
      }
      XmlNodeList stepNodes=elementNode.SelectNodes(PageXmlSerializer.StepTag);
      if (isTextType)
      {
         XmlNode textNode=elementNode.SelectSingleNode(PageXmlSerializer.TextTag);
         if (textNode!=null)
         {
            element=new PageTextElement(textNode.InnerText);
         }
      }
      else
      {
         if (isImageType)
         {
            XmlNode srcNode=elementNode.SelectSingleNode(PageXmlSerializer.ImageSrcTag);
            if (srcNode!=null)
            {
               element=new PageImageElement(srcNode.InnerText);
            }
         }
         else
         {
            if (isLinkType)
            {
               element=new PageLinkElement();
            }
            else
            {
               element=new PageElement();
            }
         }
      }

      foreach (XmlNode stepNode in stepNodes)
      {
         XmlNode tagNode=stepNode.SelectSingleNode(PageXmlSerializer.TagNameTag);
         // A missing tag child becomes an empty string. The seqno child must be present and must
         // parse as a 16-bit integer.
         PageStep step=new PageStep(((tagNode==null)?"":tagNode.InnerXml),XmlConvert.ToInt16(stepNode.SelectSingleNode(PageXmlSerializer.SeqNoTag).InnerXml));
         element.steps.Add(step);
      }

      if (!(isImageType||isTextType))
      {
         readParseDelimiters(elementNode,element);
         readAnchor(elementNode,element);
      }

      // The name comes from the attribute when it is present. Anchors are written without one and
      // get their name in readAnchor instead.
      XmlAttribute nameAttr=(XmlAttribute)elementNode.Attributes.GetNamedItem(PageXmlSerializer.NameAttr);
      if ((nameAttr!=null)&&(element!=null))
      {
         element.name=nameAttr.Value;
      }

      return element;
   }

   /// <summary>
   /// Marks the element as a parse element whenever a parse child exists, even an empty one. It
   /// then fills slot 0 from start and slot 1 from end, flagging each delimiter with its role.
   /// </summary>
   static protected void readParseDelimiters(XmlNode node,PageElement element)
   {
      XmlNode parseNode=node.SelectSingleNode(PageXmlSerializer.ParseTag);
      if (parseNode!=null)
      {
         element.isParse=true;
         // start delimiter
         XmlNode parse1Node=parseNode.SelectSingleNode(PageXmlSerializer.StartTag);
         if (parse1Node!=null)
         {
            PageElement delim1=readElement(parse1Node);
            delim1.isParseStart=true;
            element.parseDelimiters[0]=delim1;
         }
         // end delimiter
         XmlNode parse2Node=parseNode.SelectSingleNode(PageXmlSerializer.EndTag);
         if (parse2Node!=null)
         {
            PageElement delim2=readElement(parse2Node);
            delim2.isParseEnd=true;
            element.parseDelimiters[1]=delim2;
         }
      }
   }

   /// <summary>
   /// Reads a nested anchor and always renames it to *Anchor, replacing any name the node carried.
   /// </summary>
   static protected void readAnchor(XmlNode node,PageElement element)
   {
      XmlNode anchorNode=node.SelectSingleNode(PageXmlSerializer.AnchorTag);
      if (anchorNode!=null)
      {
         PageElement anchordElement=readElement(anchorNode);
         anchordElement.name="*Anchor";
         element.anchorElement=anchordElement;
      }
   }

   /// <summary>
   /// Writes nothing when the path is null or has no legs; readPrePath then finds no pre_path and
   /// leaves the path empty. Every non-null part of each leg is written. readPrePath later tells
   /// request legs from form legs by whether leg_url is present.
   /// </summary>
   static bool writePrePath(XmlTextWriter writer,RecordedPath recordedPath) {
      bool result=true;

      if (recordedPath!=null)
      {
         PathLeg[] legs=recordedPath.GetLegs();
         if (legs.Length>0)
         {
            writer.WriteStartElement(PrePathTag);
            foreach (PathLeg l in legs)
            {
               writer.WriteStartElement(LegTag);
               if (l.url!=null) 
               {
                  writer.WriteStartElement(LegUrlTag);
                     writer.WriteCData(l.url);
                  writer.WriteEndElement();
               }                  
               if (l.headers!=null)       
               {
                  writer.WriteStartElement(LegHeadersTag);
                     writer.WriteCData(l.headers);
                  writer.WriteEndElement();
               }
               if (l.postData!=null)
               {
                  writer.WriteStartElement(LegPostDataTag);
                     // Post data is raw bytes, so it is stored as Base64 text, and readPrePath
                     // decodes it with Convert.FromBase64String.
                     writer.WriteCData(Convert.ToBase64String(l.postData));
                  writer.WriteEndElement();
               }
               if (l.inptNames!=null)
               {
                  // i pairs each input name with the value at the same index in inptValues, so
                  // that array must be at least as long as inptNames. A null or empty value is
                  // written with no val attribute.
                  int i = 0;
                  foreach (string entry in l.inptNames)
                  {
                     writer.WriteStartElement(LegInputTag);
                        writer.WriteAttributeString(PageXmlSerializer.NameAttr,entry);
                           if ((l.inptValues[i]!=null)&&(l.inptValues[i].Length>0))
                           {
                              writer.WriteAttributeString(PageXmlSerializer.ValAttr,l.inptValues[i]);
                           }
                        writer.WriteEndElement();
                        i++;
                  }
               }
               if (l.submitName!=null)
               {
                  writer.WriteElementString(LegSubmitNameTag,l.submitName);
               }
               if (l.submitHtml!=null)       
               {
                  writer.WriteStartElement(LegSubmitHtmlTag);
                     writer.WriteCData(l.submitHtml);
                  writer.WriteEndElement();
               }
               writer.WriteEndElement();
            }
            writer.WriteEndElement();
         }
      }

      return result;
   }

   /// <summary>
   /// Clears the path first, so afterwards it holds only legs read from this node. A leg with
   /// leg_url is added from its URL, optional headers and decoded post data. A leg without one is
   /// added from its inputs and submit parts. Any exception, such as malformed Base64, ends the
   /// read with false and keeps the legs added before it.
   /// </summary>
   static bool readPrePath(XmlNode variant,RecordedPath recordedPath)
   {
      bool result=true;
      recordedPath.Clear();

      try
      {
         XmlNode pathNode=variant.SelectSingleNode(PageXmlSerializer.PrePathTag);
         if (pathNode!=null)
         {
            XmlNodeList pathLegs=pathNode.SelectNodes(PageXmlSerializer.LegTag);
            foreach (XmlNode l in pathLegs)
            {
               XmlNode url=l.SelectSingleNode(PageXmlSerializer.LegUrlTag);
               XmlNode headers=l.SelectSingleNode(PageXmlSerializer.LegHeadersTag);
               XmlNode post=l.SelectSingleNode(PageXmlSerializer.LegPostDataTag);
               if (url!=null)
               {
                  recordedPath.AddLeg(url.InnerText,((headers==null)?null:headers.InnerText),((post==null)?null:Convert.FromBase64String(post.InnerText)));
               }
               else
               {
                  XmlNodeList inputNames=l.SelectNodes(PageXmlSerializer.LegInputTag);
                  XmlNode submitName=l.SelectSingleNode(PageXmlSerializer.LegSubmitNameTag);
                  XmlNode submitHtml=l.SelectSingleNode(PageXmlSerializer.LegSubmitHtmlTag);
                  if (inputNames!=null)
                  {
                     ArrayList names=new ArrayList();
                     ArrayList values=new ArrayList();

                     foreach (XmlNode ip in inputNames)
                     {
                        XmlNode ni=ip.Attributes.GetNamedItem(PageXmlSerializer.NameAttr);
                        XmlNode si=ip.Attributes.GetNamedItem(PageXmlSerializer.ValAttr);
                        // An input is kept only when it has both name and val. The two lists grow
                        // together, so index i of names matches index i of values.
                        if ((ni!=null)&&(si!=null))
                        {
                           names.Add(ni.InnerText);
                           values.Add(si.InnerText);
                        }
                     }

                     // ToArray with typeof(string) yields real string arrays for the cast.
                     recordedPath.AddLeg((string[])names.ToArray(typeof(string)),(string[])values.ToArray(typeof(string)),((submitName==null)?null:submitName.InnerText),((submitHtml==null)?null:submitHtml.InnerText));
                  }
               }
            }
         }

      }
      catch (Exception)
      {
         return false;
      }
      return result;
   }

   static void printXmlNode(XmlNode node,string indent)
   {
      XmlNodeList nodeChildren=node.ChildNodes;
      if (nodeChildren!=null)
      {
         foreach (XmlNode n in nodeChildren)
         {
            printXmlNode(n,indent+" ");
         }
      }
   }

   /// <summary>
   /// Writes one value element per entry of multipleElements, in order, inside the element the
   /// caller opened. With two entries reading a and b, the output is two value elements. With none,
   /// the single placeholder value keeps the element from being empty.
   /// </summary>
   static bool writeMultipleValues(XmlTextWriter writer,PageElement multiple)
   {
      bool writeResult=true;

      bool written=false; // flag indicates if anything was written to the XML output
      foreach (PageElement element in multiple.multipleElements)
      {
         writer.WriteElementString(ValueTag,element.text);
         written=true;
      }

      if (!written)
      { // write placeholder entry to XML ouput
         writer.WriteElementString(ValueTag,"# FIELD NOT FOUND #");
      }

      return writeResult;
   }

   /// <summary>
   /// Builds the whole snapshot in one pass into fileName, overwriting any existing file, in UTF-8.
   /// An InvalidOperationException, which the writer raises when a write is attempted in an invalid
   /// state, stops the output and yields false. Other exceptions reach the caller after the finally
   /// block has closed the file.
   /// </summary>
   public bool writeValues(PageModel model,string fileName)
   { // output all element values to XML file
      bool writeResult=true;

      XmlTextWriter resultWriter=new XmlTextWriter(new StreamWriter(fileName,false,System.Text.Encoding.UTF8));
      resultWriter.Formatting=Formatting.Indented;
      resultWriter.WriteStartDocument();
      resultWriter.WriteStartElement(SnapshotTag);
         // save the current eyeon version in the document XML
         string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

         resultWriter.WriteElementString(VersionTag,version);
         DateTime dt=DateTime.Now;
         // Date and time use the local clock and the current culture's short formats, so the text
         // depends on machine settings.
         resultWriter.WriteElementString(TimestampTag,dt.ToShortDateString()+" "+dt.ToShortTimeString());
         try
         {
            // write URL
            resultWriter.WriteStartElement(UrlTag);
               resultWriter.WriteCData(model.url);
            resultWriter.WriteEndElement();

            // write Page
            resultWriter.WriteStartElement(PageTag);
            resultWriter.WriteElementString(PageNoTag,Convert.ToString(model.pageNo));

            // The page section reuses the url tag, here holding queryUrl, so a url element appears
            // both directly under snapshot and inside page.
            resultWriter.WriteStartElement(UrlTag);
               resultWriter.WriteCData(model.queryUrl);
            resultWriter.WriteEndElement();

            resultWriter.WriteStartElement(ElementsTag);

               // isGroup marks a group and isMultiple a multiple field. Elements with neither flag
               // write one value. Group is checked first, so an element with both flags is written
               // as a group.
               foreach (PageElement element in model.elements)
               {
                  if ((!element.isGroup)&&(!element.isMultiple))
                  {  // write text or image element
                     resultWriter.WriteStartElement(ElementTag);
                        resultWriter.WriteAttributeString(NameAttr,element.name);
                        resultWriter.WriteElementString(ValueTag,element.text);
                     resultWriter.WriteEndElement();
                  }
                  else
                  {
                     if (element.isGroup)
                     {  // write group element
                        // writeGroupValues writes the group's own markup; no element wrapper is
                        // opened for it here.
                        writeGroupValues(resultWriter,element);
                     }
                     else
                     {  // write multiple element i.e FIELD type
                        resultWriter.WriteStartElement(ElementTag);
                           resultWriter.WriteAttributeString(NameAttr,element.name);
                           writeMultipleValues(resultWriter,element);
                           resultWriter.WriteEndElement();
                     }
                  }
               }
               // These three ends close elements, page and snapshot in that order, matching the
               // opens above.
               resultWriter.WriteEndElement();

            resultWriter.WriteEndElement();
            resultWriter.WriteEndElement();

            resultWriter.WriteEndDocument();
         }
         catch (System.InvalidOperationException)
         {
            resultWriter.Flush();
            writeResult=false;
         }

      finally
      {
         // Runs on success, after the caught exception and when any other exception propagates, so
         // the file is closed whether or not writing finished.
         resultWriter.Flush();
         resultWriter.Close();
      }

      return writeResult;
   }
}

} // namespace PageExport

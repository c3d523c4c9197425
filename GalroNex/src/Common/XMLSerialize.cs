using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace GalroNex.Common
{
	/// <summary>
	/// Summary description for XMLSerialize.
	/// </summary>
	public partial class XMLSerialize
	{
		#region Schema Constants
		/// <summary>
		/// These element names are the saved file format, and existing script and value files are
		/// read back by them, so changing one breaks older files.
		/// </summary>
		const string TAG_URL					= "url";
		const string TAG_DOCUMENT				= "doc";
		const string TAG_ELEMENTS				= "elements";
		const string TAG_ELEMENT				= "element";
		const string TAG_STEP					= "step";
		const string TAG_TAG					= "tag";
		const string TAG_SEQNO					= "seqno";
		const string TAG_TEXT					= "text";
		const string TAG_IMAGE_SRC				= "image_src";
		const string TAG_CHILDREN				= "children";
		const string TAG_CHILD					= "child";
		const string TAG_SECOND					= "second";
		const string TAG_MULTIPLE				= "multiple";
		const string TAG_PARSE					= "parse";
		const string TAG_START					= "start";
		const string TAG_END					= "end";
		const string TAG_GROUP					= "groupa";
		const string TAG_ANCHOR					= "anchor";
		const string TAG_SNAPSHOT				= "snapshot";
		const string TAG_TIMESTAMP				= "timestamp";
		const string TAG_VALUE					= "value";
		const string TAG_NAVIGATION				= "navigation";
		const string TAG_NAVIGATION_FILTER		= "navigation_filter";
		const string TAG_VERSION				= "version";
		const string TAG_PAGE					= "page";
		const string TAG_PAGENO					= "pageno";
		const string TAG_MAXPAGES				= "maxpages";
		const string TAG_PRE_PATH				= "pre_path";
		const string TAG_LEG					= "leg";
		const string TAG_LEG_URL				= "leg_url";
		const string TAG_LEG_HEADERS			= "leg_headers";
		const string TAG_LEG_POSTDATA			= "leg_postdata";
		const string TAG_LEG_INPUT				= "leg_input";
		const string TAG_LEG_SUBMIT_NAME		= "leg_submit_name";
		const string TAG_LEG_SUBMIT_HTML		= "leg_submit_html";
		const string TAG_NO						= "no";
		const string TAG_VARIANT				= "variant";
		const string TAG_NAME					= "name";
		const string TAG_TYPE					= "type";
		const string TAG_VAL					= "val";

		const string TYPE_FIELD					= "FIELD";
		const string TYPE_IMAGE					= "IMAGE";
		const string TYPE_TEXT					= "TEXT";
		const string TYPE_LINK					= "LINK";

		#endregion
		#region Writing values to XML

		/// <summary>
		/// Write out anchor element and the steps for locating it
		/// </summary>
		private static void WriteAnchor(XmlTextWriter writer,PageElement anchorElement)
		{
			writer.WriteStartElement(TAG_ANCHOR);
			// The exact runtime class name is matched, so a subclass of PageTextElement or
			// PageImageElement gets no type attribute and only its steps are written.
			if (anchorElement.GetType().Name == "PageTextElement")
			{
				// The attribute has to be written while the anchor start tag is still open, before
				// any child element is started.
				writer.WriteAttributeString(TAG_TYPE,TYPE_TEXT);
				writer.WriteStartElement(TAG_TEXT);
				// WriteCData throws ArgumentException if the text contains "]]>".
				writer.WriteCData(((PageTextElement)anchorElement).text);
				writer.WriteEndElement();
			}
			else if (anchorElement.GetType().Name == "PageImageElement")
			{
				writer.WriteAttributeString(TAG_TYPE,TYPE_IMAGE);
				writer.WriteStartElement(TAG_IMAGE_SRC);
				writer.WriteCData(((PageImageElement)anchorElement).imageSrc);
				writer.WriteEndElement();			
			}
			writeSteps(writer,anchorElement);
			writer.WriteEndElement();
		}
		/// <summary>
		/// Write out the steps used to locate the element
		/// </summary>
		private static void writeSteps(XmlTextWriter writer, PageElement element)
		{
			// Write the steps
			StepArray steps = element.steps;
			for (int i=0; i<steps.Count;i++)
			{	
				Step step = steps[i];
				writer.WriteStartElement(TAG_STEP);
				// An empty tag name is left out rather than written as an empty element.
				if (step.tag.Length > 0)
				{
					writer.WriteElementString(TAG_TAG,step.tag);
				}
				// readElement parses this back with ToInt16, so the sequence number must lie in
				// -32768..32767.
				writer.WriteElementString(TAG_SEQNO, XmlConvert.ToString(step.oneUpSeqno));
				writer.WriteEndElement();
			}
		}


		/// <summary>
		/// Write out the parse delimiter steps
		/// </summary>
		protected static void writeParseElement(XmlTextWriter writer, PageElement parseElement)
		{
			writer.WriteStartElement(TAG_PARSE);
			// Slot 0 holds the start delimiter and slot 1 the end one, and either may be null, in
			// which case its element is omitted.
			if (parseElement.parseDelimiters[0]!=null)
			{
				PageElement parseStart = parseElement.parseDelimiters[0];
				writeParseDelimiter(writer, TAG_START, parseStart);
			}
			if (parseElement.parseDelimiters[1]!=null)
			{
				PageElement parseEnd = parseElement.parseDelimiters[1];
				writeParseDelimiter(writer, TAG_END, parseEnd);
			}
			writer.WriteEndElement();
		}
		/// <summary>
		/// Common method to write out a start or end parse delimiter
		/// </summary>
		protected static void writeParseDelimiter(XmlTextWriter writer, string tag, PageElement delim)
		{
			writer.WriteStartElement(tag);
			writer.WriteAttributeString(TAG_NAME,delim.name);

			// A text delimiter is stored as its text only, and any other delimiter as its steps
			// only.
			if (delim.GetType().Name=="PageTextElement")
			{
				// if text, write the text
				writer.WriteAttributeString(TAG_TYPE,TYPE_TEXT);
				writer.WriteStartElement(TAG_TEXT);
				writer.WriteCData(((PageTextElement)delim).text);
				writer.WriteEndElement();
			}
			else
			{
				// Otherwise write the steps
				writeSteps(writer, delim);
			}
			writer.WriteEndElement();
		}

		#endregion

		#region Reading value from XML

		/// <summary>
		/// Read an element node from the XML
		/// </summary>
		protected static PageElement readElement(XmlNode elementNode)
		{
			PageElement pe = null;

			// Check if the element is an image or text
			XmlAttribute typeAtt = (XmlAttribute) elementNode.Attributes.GetNamedItem( TAG_TYPE );
			// A missing or unrecognised type attribute falls back to a plain PageElement. The
			// comparison is exact and case-sensitive.
			bool isImage = false;
			bool isText = false;
			bool isLink = false;
			if (typeAtt!=null){
				if (typeAtt.InnerText == TYPE_IMAGE) 
					isImage=true;
				else if (typeAtt.InnerText == TYPE_TEXT)
					isText=true;
				else if (typeAtt.InnerText == TYPE_LINK)
					isLink=true;
			}

			// Read in the steps from the element node
			XmlNodeList stepNodeList = elementNode.SelectNodes( TAG_STEP );

			// Create an element	
			if (isText) 
			{
				XmlNode textNode = elementNode.SelectSingleNode(TAG_TEXT);
				if (textNode!=null) pe = new PageTextElement(textNode.InnerText);
			}
			else if (isImage)
			{ 
				XmlNode imageSrcNode = elementNode.SelectSingleNode(TAG_IMAGE_SRC);
				if (imageSrcNode!=null) pe = new PageImageElement(imageSrcNode.InnerText);
			}
			else if (isLink) 
			{
				pe = new PageLinkElement();
			}
			else 
				pe = new PageElement();
			// Read the step nodes and append them to the element
			foreach (XmlNode sn in stepNodeList)
			{
				// Every step must have a seqno child. A step going up has no tag child (writeSteps
				// leaves an empty tag out) and gets an empty tag back.
				XmlNode tagNode = sn.SelectSingleNode( TAG_TAG );
				Step stp = new Step(tagNode==null?"":tagNode.InnerXml, XmlConvert.ToInt16( sn.SelectSingleNode( TAG_SEQNO ).InnerXml ) );
				pe.steps.Add( stp );			
			}
			// Only link and plain elements carry parse delimiters and anchors. Reading them calls
			// readElement again, so nested delimiters are read recursively.
			if (!isImage && !isText)
			{
				// read in any parse constructs
				readParseDelimiters(elementNode,pe);
				// read in anchor elements if they exist
				readAnchor(elementNode,pe);
			}
			// Set the element name and return the PageElement
			XmlAttribute nameAtt = (XmlAttribute) elementNode.Attributes.GetNamedItem( TAG_NAME );
			// The name is applied last, after the nested reads have finished.
			if (nameAtt != null && pe!=null)
				pe.name = nameAtt.Value;
			return pe;
		}

		/// <summary>
		/// Read in parse delimiters from xml
		/// </summary>
		protected static void readParseDelimiters(XmlNode node, PageElement element)
		{
			XmlNode parseNode = node.SelectSingleNode(TAG_PARSE);

			if (parseNode!=null)
			{
				// The parse flag is set whenever a parse element exists, even one with no start or
				// end inside it.
				element.isParse = true;
				XmlNode parseStart = parseNode.SelectSingleNode(TAG_START);
				if (parseStart!=null)
				{
					PageElement pe = readElement(parseStart);
					pe.isParseStart = true;
					element.parseDelimiters[0] = pe;
				}
				XmlNode parseEnd = parseNode.SelectSingleNode(TAG_END);
				if (parseEnd!=null)
				{
					PageElement pe = readElement(parseEnd);
					pe.isParseEnd = true;
					element.parseDelimiters[1]=pe;
				}
			}
		}

		/// <summary>
		/// Read in any anchors from the xml
		/// </summary>
		protected static void readAnchor(XmlNode node, PageElement element)
		{
			XmlNode anchor = node.SelectSingleNode(TAG_ANCHOR);
			if (anchor !=null)
			{
				PageElement anchorEl = readElement(anchor);   
				// Anchors are written without a name attribute, so this fixed name is what they
				// always get after loading.
				anchorEl.name = "*Anchor";
				element.anchorElement=anchorEl;
			}
		}


		#endregion
		#region Read and Write from file

		/* MultiValue
		Read a file that contains multiple variants. Even if only one variant
		is written into XML file, it is written as an array and read back
		as an array. This code checks for the presence of multiple variant
		elements then either reads them or if only one element is there
		it wraps it in an array before returning it.
		*/

		public static PageModel[] readXML(string fileName)
		{
			// now open and read the file
			XmlDocument doc = new XmlDocument();
			// No external DTDs or entities are fetched while the document loads.
			doc.XmlResolver = null;

			StreamReader reader = Crypto.GetReader(fileName);
                                                             
			try {
				doc.Load(reader);
			} finally {
				// The whole document is in memory after Load, so the reader can be closed before
				// the nodes are walked; a file that does not load is closed as well.
				reader.Close();
			}

			// Variant elements are found at any depth in document order, and the models come back
			// in that same order.
			XmlNodeList variants = doc.GetElementsByTagName( TAG_VARIANT );
			if (variants.Count > 0) {
				PageModel[] models = new PageModel[variants.Count];

				int serNo = 0;
				foreach (XmlNode variant in variants)
				{
					models[serNo] = ReadVariant(variant);
					serNo++;
				}
				return models;
			} else {
				// this is an old file without variants
				// A file without variant elements is read as one variant from its root, so callers
				// always get an array of at least one model.
				PageModel[] models = new PageModel[1];
				models[0] = ReadVariant(doc.DocumentElement);
				return models;
			}
		}

		/// <summary>
		/// Read pre-path from xml
		/// </summary>
		private static bool readPrePath(XmlNode variant, RecordedPath recordedPath)
		{
			bool retVal = true;
			// The path is cleared first, so after a failure it keeps only the legs added before
			// the exception.
			recordedPath.Clear();
			try {
				XmlNode prePathNode = variant.SelectSingleNode(TAG_PRE_PATH);
				if (prePathNode!=null) {
					XmlNodeList legs = prePathNode.SelectNodes(TAG_LEG);
					foreach(XmlNode leg in legs)
					{
						XmlNode legUrl = leg.SelectSingleNode(TAG_LEG_URL);
						XmlNode legHeaders = leg.SelectSingleNode(TAG_LEG_HEADERS);
						XmlNode legPostData = leg.SelectSingleNode(TAG_LEG_POSTDATA);
						// A leg that has leg_url is a URL leg, and any inputs it holds are
						// ignored. Headers and post data are optional, and post data is
						// base64-decoded.
						if (legUrl != null) {
							recordedPath.AddLeg(legUrl.InnerText,
								legHeaders==null?null:legHeaders.InnerText,
								legPostData==null?null:Convert.FromBase64String(legPostData.InnerText));
						} else {
							XmlNodeList legInputs = leg.SelectNodes(TAG_LEG_INPUT);
							XmlNode legSubmitName = leg.SelectSingleNode(TAG_LEG_SUBMIT_NAME);
							XmlNode legSubmitHtml = leg.SelectSingleNode(TAG_LEG_SUBMIT_HTML);
							if (legInputs != null) {
								ArrayList inptNames = new ArrayList();
								ArrayList inptValues = new ArrayList();
								foreach(XmlNode legInput in legInputs) {
									XmlNode inptName = legInput.Attributes.GetNamedItem(TAG_NAME); 
									XmlNode inptValue = legInput.Attributes.GetNamedItem(TAG_VAL); 
									// An input saved with an empty value has no val attribute and
									// is skipped here. Names and values stay paired by index.
									if (inptName!=null && inptValue!=null) {
										inptNames.Add(inptName.InnerText);
										inptValues.Add(inptValue.InnerText);
									}
								}
								// ToArray with the String type builds a real string[], so the cast
								// succeeds.
								recordedPath.AddLeg((string[]) inptNames.ToArray(typeof(string)),
									(string[]) inptValues.ToArray(typeof(string)),
									legSubmitName==null?null:legSubmitName.InnerText,
									legSubmitHtml==null?null:legSubmitHtml.InnerText);
							}
						}
					}
				}
			} catch (Exception) {
				// Any malformed content, such as bad base64, is reported as false instead of being
				// thrown.
				return false;
			}
			return retVal;
		}

		private static void printXmlNode(XmlNode node, string indent) {
			XmlNodeList list = node.ChildNodes;
			if (list!=null)
				foreach(XmlNode child in list) {
					printXmlNode(child,indent+" ");
				}
		}

		private static bool writePrePath(XmlTextWriter writer, RecordedPath recordedPath)
		{
			bool retVal = true;
			if (recordedPath!=null)
			{
				RecordedPathLeg[] rpl = recordedPath.GetLegs();
				// An empty path writes no pre_path element, and readPrePath then yields an empty
				// path.
				if (rpl.Length > 0) {
					writer.WriteStartElement(TAG_PRE_PATH);
					foreach(RecordedPathLeg leg in rpl)
					{
						writer.WriteStartElement(TAG_LEG);
						if (leg.url !=null) {
							writer.WriteStartElement(TAG_LEG_URL);
							writer.WriteCData(leg.url);
							writer.WriteEndElement();
						}
						if (leg.headers != null) {
							writer.WriteStartElement(TAG_LEG_HEADERS);
							writer.WriteCData(leg.headers);
							writer.WriteEndElement();
						}
						if (leg.postData != null) {
							writer.WriteStartElement(TAG_LEG_POSTDATA);
							// Post data is arbitrary bytes, so it is stored as base64 text.
							writer.WriteCData(Convert.ToBase64String(leg.postData));
							writer.WriteEndElement();
						}
						if (leg.inptNames != null) {
							int indx = 0;
							foreach(string inptName in leg.inptNames) {
								// inptValues is read in parallel with inptNames and must be at
								// least as long.
								string inptValue = leg.inptValues[indx];
								writer.WriteStartElement(TAG_LEG_INPUT);
								writer.WriteAttributeString(TAG_NAME,inptName);
								if (inptValue !=null && inptValue.Length>0) 
									writer.WriteAttributeString(TAG_VAL,inptValue);
								writer.WriteEndElement();
								indx++;
							}
						}
						if (leg.submitName != null) {
							writer.WriteElementString(TAG_LEG_SUBMIT_NAME,leg.submitName);
						}
						if (leg.submitHtml != null) {
							writer.WriteStartElement(TAG_LEG_SUBMIT_HTML);
							writer.WriteCData(leg.submitHtml);
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
			}
			return retVal;
		}
		

		/* MultiValue
		Write a snapshot of one or more variants to file. 
		*/
		public bool writeValues(PageModel model, string fileName)
		{            
			bool retVal = true;
			// The file is overwritten and always written as UTF-8.
			XmlTextWriter writer = new XmlTextWriter(new System.IO.StreamWriter(fileName, false, System.Text.Encoding.UTF8));  
             
			writer.Formatting = Formatting.Indented;            
			writer.WriteStartDocument();
			writer.WriteStartElement(TAG_SNAPSHOT);

			// This is the version of this library, whichever program calls writeValues.
			System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
			string version = asm.GetName().Version.ToString();            
			writer.WriteElementString(TAG_VERSION, version);

			DateTime time = System.DateTime.Now;              					                        
			// The timestamp uses the current culture's short formats, so its text varies by
			// machine.
			writer.WriteElementString(TAG_TIMESTAMP, time.ToShortDateString() + " "+ time.ToShortTimeString() );
           
			try{
				writer.WriteStartElement(TAG_URL);
				writer.WriteCData(model.url);
				writer.WriteEndElement();     
                // CombineValuesFiles copies the contents of this page element from later files.
                writer.WriteStartElement(TAG_PAGE);
				writer.WriteElementString(TAG_PAGENO, Convert.ToString(model.pageNo));
				writer.WriteStartElement(TAG_URL);
				writer.WriteCData(model.queryUrl);
				writer.WriteEndElement();
                writer.WriteStartElement(TAG_ELEMENTS);

				foreach(PageElement element in model.elements)
				{
					// If both group and multiple are set, group wins.
					if (!element.isGroup && !element.isMultiple) {
						writer.WriteStartElement(TAG_ELEMENT);
						writer.WriteAttributeString( TAG_NAME, element.name);
						writer.WriteElementString( TAG_VALUE, element.text);
						writer.WriteEndElement();					
					}
					else if (element.isGroup)
					{
						writeGroupValues(writer, element);
					}
					else { // multiple occurrences
						writer.WriteStartElement(TAG_ELEMENT);
						writer.WriteAttributeString( TAG_NAME, element.name);
						writeMultipleValues(writer, element);
						writer.WriteEndElement();

					}
				}
				// These close elements, page and snapshot, in that order.
				writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
			} catch (InvalidOperationException)
			{
				writer.Flush();
				retVal = false;
			} finally
			{
				writer.Flush();
				writer.Close();
			}

			return retVal;
		}
		private static bool writeMultipleValues(XmlTextWriter writer, PageElement multiple)
		{
			bool retVal = true;
			bool first = false;
			foreach(PageElement element in multiple.multipleElements)
			{						
				writer.WriteElementString( TAG_VALUE, element.text);		
				first = true;
			}
			// An element with no occurrences gets a placeholder value, so it never appears empty.
			if (!first) {
				writer.WriteElementString( TAG_VALUE, "# FIELD NOT FOUND #");		
			}

			return retVal;
		}


		#endregion

		/* Multi_Page
		Combine multiple files max.000.val ... max.nnn.val into one file. The first file writes all of
		the attributes that are already set up for each page. Successive pages simply write the
		page and attribute instance.
		*/
		
		/// <summary>
		/// Combines multiple value files into one. The first file in the series that was read (max.000.val)
		/// contains the values used to analyze all of the following pages. The successive pages do not 
		/// contain any repetition of this information and need to be combined into one XML file.
		/// </summary>
		/// <param name="scriptName">Name of the Script</param>
		public static bool CombineValuesFiles(string scriptName) {
			try {
				// Find all instances of the value files that are in the designer
				string[] files = Directory.GetFiles(Constants.DataDirectory, scriptName+".*.val");
				Array.Sort(files); // name order, .000 first: other systems do not list files sorted
				// The first file processed supplies the whole document, and each later file
				// contributes only its page.
				if (files.Length>1) {
					// Create an XmlDocument to contain the final output
					XmlDocument doc1 = new XmlDocument();
					doc1.XmlResolver = null;
					XmlDocument doc2 = new XmlDocument();
					doc2.XmlResolver = null;
					XmlNode root = null;
					// The FIRST flag is set to true for the first file visited (max.000.val)
					bool FIRST = true;
					// Visit all of the max.000.val .... max.nnn.val files collecting individual pages	
					foreach (string fileName in files) {
						// Open the Xml File
						FileStream fs = new FileStream(fileName,FileMode.Open,FileAccess.Read );
						try {
							if (FIRST) {
								// The first file holds the full definition, read it in
								FIRST = false;
								doc1.Load(fs);
								root = doc1.GetElementsByTagName(TAG_SNAPSHOT)[0];
							} else {
								// Otherwise, read it in and collect the values
								doc2.Load(fs);
								XmlNodeList pages = doc2.GetElementsByTagName(TAG_PAGE);
								// Only the first page of each later file is taken, and a file with no
								// page element adds nothing.
								if (pages.Count > 0) {
									// Append the page node
									XmlNode page = pages[0];
									// A node from doc2 cannot be appended to doc1, so a new element is
									// created in doc1 and its contents are copied over as XML text.
									XmlNode newPage = root.AppendChild(doc1.CreateElement(TAG_PAGE));
									newPage.InnerXml = page.InnerXml;
								}
							}
						} finally {
							// Close the Xml File Stream, also when it does not load
							fs.Close();
						}
					}    
					// Write out the final output
					FileStream fs2 = new FileStream(Constants.DataDirectory+"\\"+scriptName+".000.val",FileMode.Create,FileAccess.Write );
					try {
						doc1.Save(fs2);
					} finally {
						fs2.Close();
					}
					// delete the collected files, keeping the combined output
					string outFile = Path.GetFullPath(Constants.DataDirectory+"\\"+scriptName+".000.val");
					foreach(string fileName in files) {
						// Paths are compared in full and case-insensitively so the combined output
						// is never deleted.
						if (String.Compare(Path.GetFullPath(fileName), outFile, true) != 0)
							File.Delete(fileName);
					}
				} else if (files.Length==1) {
					// if there is only one value file, simply move it to the end of the solution name
					File.Move(files[0],Constants.DataDirectory+"\\"+scriptName+".000.val");
				}
			} catch (Exception) {
				// Any IO or XML error gives false, possibly after the output was written or some
				// inputs deleted.
				return false;
			}
			return true;
		}
	}
}

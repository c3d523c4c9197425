/*
 * Saves an array of page models as an XML script file, one variant per model, and rebuilds each
 * variant as a PageModel. writeXML writes the variants in array order. Each holds the url, the
 * recorded pre-path, the element list, an optional navigation block and maxpages.
 * writeElementContent is shared by top-level elements, the navigation, its filter, group fields
 * and the second instance. On reading, ReadVariant sends each top-level element through
 * readScriptElement, which restores the group and multiple parts. writeGroupValues writes a
 * group's current values under "group.field" names.
 */
using System;
using System.Xml;

namespace GalroNex.Common
{
	/// <summary>
	/// The script file: every variant of a script, written and read back.
	/// </summary>
	public partial class XMLSerialize
	{
		/* Script file
		<doc>
		  <variant no="0">
		    <url/> <pre_path/>
		    <elements>
		      <element name="" type="FIELD|LINK"> step* parse? anchor?
		        <groupa> element* </groupa>             (a group's fields)
		        <multiple> <second> step* </second> </multiple>
		      </element>
		    </elements>
		    <navigation> step* anchor? <navigation_filter name=""> step* </navigation_filter> </navigation>
		    <maxpages/>
		  </variant>
		</doc>
		*/

		/// <summary>
		/// Writes the variants of a script through Crypto (encrypted while a password is set).
		/// </summary>
		public static bool writeXML(PageModel[] models, string fileName)
		{
			// Only an InvalidOperationException from the writer turns the result false; any other
			// exception leaves the method once the finally block has closed the writer.
			bool retVal = true;
			XmlTextWriter writer = new XmlTextWriter(Crypto.GetWriter(fileName));
			writer.Formatting = Formatting.Indented;
			try
			{
				writer.WriteStartDocument();
				writer.WriteStartElement(TAG_DOCUMENT);
				for (int i = 0; i < models.Length; i++)
				{
					PageModel model = models[i];
					writer.WriteStartElement(TAG_VARIANT);
					// The number is the array index, so variants are numbered from 0 in array
					// order; ReadVariant does not read this attribute.
					writer.WriteAttributeString(TAG_NO, XmlConvert.ToString(i));
					writer.WriteStartElement(TAG_URL);
					writer.WriteCData(model.url);
					writer.WriteEndElement();
					writePrePath(writer, model.recordedPath);
					writer.WriteStartElement(TAG_ELEMENTS);
					foreach (PageElement element in model.elements)
						writeElement(writer, TAG_ELEMENT, element);
					writer.WriteEndElement();
					// The navigation block is written only when a navigation element exists, and
					// the filter only inside it, so a filter on its own is not saved.
					if (model.navigationElement != null)
					{
						writer.WriteStartElement(TAG_NAVIGATION);
						// The navigation's attributes and steps go straight onto the navigation
						// tag; ReadVariant reads them back by calling readElement on that same
						// node.
						writeElementContent(writer, model.navigationElement);
						if (model.nextElementFilter != null)
							writeElement(writer, TAG_NAVIGATION_FILTER, model.nextElementFilter);
						writer.WriteEndElement();
					}
					writer.WriteElementString(TAG_MAXPAGES, XmlConvert.ToString(model.maxPages));
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
			catch (InvalidOperationException)
			{
				retVal = false;
			}
			finally
			{
				// Runs after a caught failure too, so whatever was written before the failure is
				// flushed to the file.
				writer.Flush();
				writer.Close();
			}
			return retVal;
		}

		private static void writeElement(XmlTextWriter writer, string tag, PageElement element)
		{
			writer.WriteStartElement(tag);
			writeElementContent(writer, element);
			writer.WriteEndElement();
		}

		// The name and type attributes, the steps, parse, anchor, group's fields and second instance.
		private static void writeElementContent(XmlTextWriter writer, PageElement element)
		{
			// A null name leaves out the attribute.
			if (element.name != null)
				writer.WriteAttributeString(TAG_NAME, element.name);
			// The type is LINK when GetLink returns true and FIELD otherwise.
			writer.WriteAttributeString(TAG_TYPE, element.GetLink() ? TYPE_LINK : TYPE_FIELD);
			writeSteps(writer, element);
			if (element.isParse)
				writeParseElement(writer, element);
			if (element.anchorElement != null)
				WriteAnchor(writer, element.anchorElement);
			// Each field goes through writeElement and so back through writeElementContent, but
			// readScriptElement reads each field with readElement only.
			if (element.isGroup)
			{
				writer.WriteStartElement(TAG_GROUP);
				foreach (PageElement field in element.groupElements)
					writeElement(writer, TAG_ELEMENT, field);
				writer.WriteEndElement();
			}
			if (element.isMultiple)
			{
				writer.WriteStartElement(TAG_MULTIPLE);
				if (element.prototype != null)
					writeElement(writer, TAG_SECOND, element.prototype);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Reads one variant (or the root of a file without variants).
		/// </summary>
		private static PageModel ReadVariant(XmlNode variant)
		{
			// Any part whose node is missing keeps the value a new PageModel starts with.
			PageModel model = new PageModel();
			XmlNode urlNode = variant.SelectSingleNode(TAG_URL);
			if (urlNode != null)
				model.url = urlNode.InnerText;
			readPrePath(variant, model.recordedPath);
			XmlNode elementsNode = variant.SelectSingleNode(TAG_ELEMENTS);
			if (elementsNode != null)
				foreach (XmlNode elementNode in elementsNode.SelectNodes(TAG_ELEMENT))
					model.addElement(readScriptElement(elementNode));
			XmlNode navigationNode = variant.SelectSingleNode(TAG_NAVIGATION);
			if (navigationNode != null)
			{
				model.navigationElement = readElement(navigationNode);
				XmlNode filterNode = navigationNode.SelectSingleNode(TAG_NAVIGATION_FILTER);
				if (filterNode != null)
					model.nextElementFilter = readElement(filterNode);
			}
			XmlNode maxPagesNode = variant.SelectSingleNode(TAG_MAXPAGES);
			if (maxPagesNode != null)
				model.maxPages = XmlConvert.ToInt32(maxPagesNode.InnerText);
			return model;
		}

		// An element with its group's fields and its second instance.
		private static PageElement readScriptElement(XmlNode elementNode)
		{
			PageElement element = readElement(elementNode);
			XmlNode groupNode = elementNode.SelectSingleNode(TAG_GROUP);
			if (groupNode != null)
			{
				// The group tag alone makes the element a group, even when it holds no fields.
				element.isGroup = true;
				foreach (XmlNode fieldNode in groupNode.SelectNodes(TAG_ELEMENT))
					element.groupElements.Add(readElement(fieldNode));
			}
			XmlNode multipleNode = elementNode.SelectSingleNode(TAG_MULTIPLE);
			if (multipleNode != null)
			{
				element.isMultiple = true;
				XmlNode secondNode = multipleNode.SelectSingleNode(TAG_SECOND);
				if (secondNode != null)
					element.prototype = readElement(secondNode);
			}
			return element;
		}

		/// <summary>
		/// A group's values, one element per field named "group.field" as the fields list shows
		/// them: a plain group writes each field's value, a multiple group with instances one value
		/// per instance.
		/// </summary>
		private static bool writeGroupValues(XmlTextWriter writer, PageElement group)
		{
			// Take a group "price" with fields "min" and "max": this writes elements named
			// "price.min" and "price.max". With three instances, each element gets three value
			// children, taken by field index i from every instance, so each instance needs at
			// least as many fields as the group.
			for (int i = 0; i < group.groupElements.Count; i++)
			{
				writer.WriteStartElement(TAG_ELEMENT);
				writer.WriteAttributeString(TAG_NAME, group.name + "." + group.groupElements[i].name);
				if (group.isMultiple && group.multipleElements.Count > 0)
				{
					foreach (PageElement instance in group.multipleElements)
						writer.WriteElementString(TAG_VALUE, instance.groupElements[i].text);
				}
				else
					writer.WriteElementString(TAG_VALUE, group.groupElements[i].text);
				writer.WriteEndElement();
			}
			// Always true; writer exceptions are not caught here.
			return true;
		}
	}
}

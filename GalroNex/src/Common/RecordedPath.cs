using System;
using System.Collections;

namespace GalroNex.Common
{
	/// <summary>
	/// One navigation of the recorded path: a URL leg (url, headers, post data) or a form leg (the
	/// form's input names and values, and the name and html of the submit that was clicked).
	/// </summary>
	public class RecordedPathLeg
	{
		public string url;
		public string headers;
		public byte[] postData;
		public string[] inptNames;
		public string[] inptValues;
		public string submitName;
		public string submitHtml;
	}

	/// <summary>
	/// The recorded navigation that leads to the page being mapped.
	/// </summary>
	public class RecordedPath
	{
		private ArrayList legs = new ArrayList();

		public void Clear()
		{
			legs.Clear();
		}

		public void AddLeg(string url, string headers, byte[] postData)
		{
			RecordedPathLeg leg = new RecordedPathLeg();
			leg.url = url;
			leg.headers = headers;
			leg.postData = postData;
			legs.Add(leg);
		}

		public void AddLeg(string[] inptNames, string[] inptValues, string submitName, string submitHtml)
		{
			RecordedPathLeg leg = new RecordedPathLeg();
			leg.inptNames = inptNames;
			leg.inptValues = inptValues;
			leg.submitName = submitName;
			leg.submitHtml = submitHtml;
			legs.Add(leg);
		}

		public RecordedPathLeg[] GetLegs()
		{
			return (RecordedPathLeg[])legs.ToArray(typeof(RecordedPathLeg));
		}
	}
}

using System.Xml;

namespace GalroNex.Common
{
	/// <summary>
	/// Summary description for INotificationTarget.
	/// </summary>
	public interface INotificationTarget
	{
		/// <summary>
		/// Notify takes the current and previous captured values as XmlDocuments. Errors come back
		/// through the errorMessage out parameter.
		/// </summary>
		string GetName();
		bool ShowCofigurationUI();
		/// <summary>
		/// Send message to performer of notification action
		/// </summary>
		/// <param name="scriptFileName">config script file name</param>
		/// <param name="webPageUrl">web page url</param>
		/// <param name="values">populated DataSet</param>
		/// <param name="prevValues"> DataSet with previous script execution values </param>
		/// <param name="notification">notification request text</param>
		/// <param name="addresses">reserved for future use</param>
		bool Notify( string scriptFileName, string webPageUrl, XmlDocument values, XmlDocument prevValues, string notification, string [] addresses, out string errorMessage );
		
		bool AddressRequired();
		bool ConfigurationRequired();
	}
}

/*
 * A hand-written SOAP client for one ItemSearch call. The ItemSearch object is serialized as the
 * bare body element in the service's namespace, Invoke posts it to the Url read from settings, and
 * the reply is read into ItemSearchResponse. The classes below map only the fields it sends
 * (access key, keywords, response groups, search index) and the one it reads (each item's small
 * image URL).
 */
namespace ZenroVex.Yamo.Core.Amazon
{
	using System.Web.Services;
	using System.Web.Services.Description;
	using System.Web.Services.Protocols;
	using System.Xml.Serialization;

	/// <summary>
	/// Client of the album-art web service, in the form of a web reference's proxy: only the
	/// ItemSearch call. The address comes from the application settings.
	/// </summary>
	[WebServiceBinding(Name = "AWSECommerceServiceBinding", Namespace = AWSECommerceService.Namespace)]
	public class AWSECommerceService : SoapHttpClientProtocol
	{
		internal const string Namespace = "http://webservices.amazon.com/AWSECommerceService/2005-10-05";

		public AWSECommerceService()
		{
			this.Url = ZenroVex.Yamo.Core.Properties.Settings.Default.ZenroVex_Yamo_Core_Amazon_AWSECommerceService;
		}

		[SoapDocumentMethod("http://soap.amazon.com/ItemSearch", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
		[return: XmlElement("ItemSearchResponse", Namespace = AWSECommerceService.Namespace)]
		public ItemSearchResponse ItemSearch([XmlElement(Namespace = AWSECommerceService.Namespace)] ItemSearch ItemSearch)
		{
			// Invoke returns the deserialized parts of the reply, and the single return value is
			// element 0.
			object[] results = this.Invoke("ItemSearch", new object[] { ItemSearch });
			return (ItemSearchResponse)results[0];
		}
	}

	[XmlType(Namespace = AWSECommerceService.Namespace)]
	public class ItemSearch
	{
		public string AWSAccessKeyId;

		/// <summary>
		/// XmlElement on an array writes one Request element per entry, with no wrapping element.
		/// </summary>
		[XmlElement("Request")]
		public ItemSearchRequest[] Request;
	}

	[XmlType(Namespace = AWSECommerceService.Namespace)]
	public class ItemSearchRequest
	{
		public string Keywords;

		[XmlElement("ResponseGroup")]
		public string[] ResponseGroup;

		public string SearchIndex;
	}

	[XmlType(AnonymousType = true, Namespace = AWSECommerceService.Namespace)]
	public class ItemSearchResponse
	{
		[XmlElement("Items")]
		public Items[] Items;
	}

	[XmlType(Namespace = AWSECommerceService.Namespace)]
	public class Items
	{
		[XmlElement("Item")]
		public Item[] Item;
	}

	[XmlType(Namespace = AWSECommerceService.Namespace)]
	public class Item
	{
		public Image SmallImage;
	}

	[XmlType(Namespace = AWSECommerceService.Namespace)]
	public class Image
	{
		public string URL;
	}
}

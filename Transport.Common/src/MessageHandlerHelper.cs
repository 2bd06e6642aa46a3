namespace Transport.Common
{
  using System;
  using System.Collections.Generic;
  using System.Net;
  using System.Linq;
  using System.Text;
  using Enterprise.Common;
  using Microsoft.Exchange.Data.Mime;
  using Microsoft.Exchange.Data.Transport.Email;
  using Microsoft.Exchange.Data.Transport.Routing;
  using Microsoft.Exchange.Data.Transport;
  using System.Reflection;

  /// <summary>
  /// <para>Code borrowed from the MS Mail API.</para>
  /// <para>These wrappers where coded to avoid direct references in the code
  /// to the MSBits API.</para>
  /// <para>The MSBits API provides only static methods thus its functionality is materialised
  /// only within those methods. The private API we ripped is local to class's instance.</para>
  /// <para>In case of any changes in MS code the wrapping method will catch them and correct accordingly.</para>
  /// </summary>
  internal static class Helper
  {
    private const string GetFileNameMethod = "GetFileName";
    private const string GetRawFileNameMethod = "GetRawFileName";

    /// <summary>
    /// Cache of resolved methods keyed by name only, so the argument types of the first call decide
    /// the overload used for all later calls.
    /// </summary>
    private static readonly Dictionary<string, MethodInfo> Methods = new Dictionary<string, MethodInfo>();    
    private static readonly Dictionary<BodyFormat, string> BodyContentTypes = new Dictionary<BodyFormat, string>();

    static Helper()
    {
      BodyContentTypes[BodyFormat.Text] = "text/plain";
      BodyContentTypes[BodyFormat.Html] = "text/html";
      // Rtf is mapped to text/enriched; formats not listed here yield an empty string.
      BodyContentTypes[BodyFormat.Rtf] = "text/enriched";
    }

    internal static string GetBodyContentType(
      BodyFormat bodyFormat)
    {
      if (BodyContentTypes.ContainsKey(bodyFormat))
      {
        return BodyContentTypes[bodyFormat];
      }

      return string.Empty;
    }

    #region Private API wrappers

    internal static bool IsBodyContentType(string contentType)
    {      
      return (bool)InvokeMethod("IsBodyContentType", new object[] { contentType });
    }

    internal static string GetFileName(
      MimePart mimePart)
    {
      Guard.CheckNotNull(mimePart, "mimePart");	      
	    object[] arguments = new object[] { mimePart };
      // Falls back to GetRawFileName when GetFileName cannot be resolved with these argument
      // types.
      MethodInfo method = GetMethodInfo(GetFileNameMethod, arguments) ?? GetMethodInfo(GetRawFileNameMethod, arguments);
      Guard.CheckNotNull(method, "methodInfo");	     
	    // A null result from the invoked method becomes an empty string.
	    return (string)method.Invoke(null, arguments) ?? string.Empty;
	       
    }

    internal static void SetFileName(
      MimePart attachmentPart,
      AttachmentType attachmentType,
      string value)
    {
      InvokeMethod("SetFileName", new object[] { attachmentPart, attachmentType, value });
    }

    /// <summary>
    /// Retrieves the character set of a MimePart.
    /// </summary>
    /// <param name="part"></param>
    /// <returns></returns>
    internal static Encoding GetEncoding(
      MimePart part)
    {
      return (Encoding)InvokeMethod("GetEncoding", new object[] { part });
    }

    internal static void SetEncoding(
      MimePart part,
      Encoding encoding)
    {
      InvokeMethod("SetEncoding", new object[] { part, encoding });
    }

    #endregion

    #region Private helper methods

    /// <summary>
    /// The first call resolves and caches the method; a missing method throws here and nothing is
    /// cached for that name. Transport threads share the cache, so it is used under its lock.
    /// </summary>
    private static object InvokeMethod(string methodName, object[] arguments)
    {
      MethodInfo methodInfo;
      lock (Methods)
      {
        if(!Methods.TryGetValue(methodName, out methodInfo))
        {
          methodInfo = GetMethodInfo(methodName, arguments);
          Guard.CheckNotNull(methodInfo, "methodInfo");
          Methods[methodName] = methodInfo;
        }
      }

      // Static methods are invoked with a null target.
      return methodInfo.Invoke(null, arguments);
    }

    private static MethodInfo GetMethodInfo(
      string methodName,
      object[] arguments)
    {	
      Guard.CheckNotEmpty(methodName, "methodName");      
      // The internal Utility type is looked up in the assembly that holds Body, by its full name.
      Type type = Assembly.GetAssembly(typeof(Body)).GetType("Microsoft.Exchange.Data.Transport.Email.Utility");
      Guard.CheckNotNull(type, "type");
      List<Type> argumentTypes = new List<Type>();
	    foreach(var argument in arguments)
	    {
        // Null arguments are rejected because their runtime type is needed to pick the overload.
        if (argument == null)
        {
          throw new ArgumentException(string.Format("parameter {1} of  method {0} is null", methodName, argumentTypes.Count));
        }
        argumentTypes.Add(argument.GetType());
	    }
      // Matches on the exact runtime types of the arguments, so a derived argument type may not
      // resolve.
      return type.GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Static, null, argumentTypes.ToArray(), null);
    }

    #endregion
  }

  public class MailItemDirection
  {
    private readonly IEnumerable<RoutingAddress> _recipients;
    private readonly RoutingAddress _fromAddress;
    private readonly HeaderList _headers;


    public MailItemDirection(RoutingAddress fromAddress, IEnumerable<RoutingAddress> recipients, HeaderList headers)
    {
      Guard.CheckNotNull(recipients, "recipients");
      Guard.CheckNotNull(headers, "headers");

      _fromAddress = fromAddress;
      _recipients = recipients;      
      _headers = headers;  


     
          this.InternalDomains = new List<string>();

          this.ExternalIpAddresses = new List<string>();
      
        

    }

    /// <summary>
    /// Outbound as soon as any recipient domain is not internal; empty recipients or all-internal
    /// recipients give false.
    /// </summary>
    public bool IsMailOutbound
    {
      get 
			{
				foreach (var recipientAddress in _recipients)
				{
					// The domain comparison uses the collection's own equality, which for the
					// default list is case-sensitive.
					if (!this.InternalDomains.Contains(recipientAddress.DomainPart))
					{
						return true;
					}
				}

				return false;
			}
    }

    public bool IsMailInbound
    {
      get 
			{
				// Backend filter always specifies 'Anonymous' when SMTP REQUIRETLS=FALSE
				if (String.Equals(AuthAsHeaderValue, "Anonymous", StringComparison.OrdinalIgnoreCase))
				{
					// but beware of messages from Pickup which were incorrectly marked as 'Anonymous'
					if (IsMessageFromPickup)
					{
						return false;
					}

					// if no MBP addresses configured to be 'internal' assume all email is inbound
					if (this.InternalDomains.Count == 0)
					{
						return true;
					}

					// Anonymous mail counts as inbound when the host's own DNS suffix is listed as
					// internal.
					if (this.IsInternalAddressDefault)
					{
						return true;
					}

					// Otherwise it is inbound when any Received header names a domain that is not
					// internal.
					foreach (var receivedDomain in ReceivedDomains)
					{
						if (!this.InternalDomains.Contains(receivedDomain))
						{
							return true;
						}
					}

					return false;
				}


				// Backend filter always specifies 'internal' when SMTP REQUIRETLS=TRUE
				// So this means this mail wasn't going through backend receive server
				if (String.Equals(AuthAsHeaderValue, "internal", StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}

				// Confirm this message was originated from internal AD account which may have been configured with person field which was never mentioned in MBP
				if (this.InternalDomains.Contains(_fromAddress.DomainPart))
				{
					return false;
				}

				// Confirm this message was received from unexpected IP
				foreach (var receivedIPAddress in ReceivedIpAddresses)
				{
					if (this.ExternalIpAddresses.Contains(receivedIPAddress))
					{
						return true;
					}
				}

				return false;
			}
    }

		private string AuthAsHeaderValue
		{
			get
			{
				var headers = _headers.FindAll("X-MS-Exchange-Organization-AuthAs");
				// Only the first AuthAs header counts; a missing header gives an empty string,
				// which matches neither value.
				return headers.Length > 0 ? headers[0].Value : string.Empty;
			}
		}

		private bool IsMessageFromPickup
		{
			get
			{
				// Pickup is recognised as exactly one Received header whose From is "pickup" and
				// no Received header that carries TCP info.
				return ReceivedDomains.Count == 1 &&
				       ReceivedIpAddresses.Count <= 0
				       && ReceivedDomains[0] != null
				       && ReceivedDomains[0].Equals("pickup", StringComparison.OrdinalIgnoreCase);
			}
		}

    private bool IsInternalAddressDefault
    {
      get
      {
        var localhostDnsSpec = GetHostDnsSuffix(Dns.GetHostName());
        return this.InternalDomains.Contains(localhostDnsSpec);
      }
    }

    private IList<string> ReceivedDomains
		{
			get
			{
				// Take domain only, use LINQ
        return (from ReceivedHeader header in _headers.FindAll(HeaderId.Received) select header.From).ToList();
			}
		}

		private IList<string> ReceivedIpAddresses
		{
			get
			{
				// Only take items with IP address, then take IP address only, use LINQ
        return (from ReceivedHeader header in _headers.FindAll(HeaderId.Received)
                where header.FromTcpInfo != null
                select header.FromTcpInfo.Trim("()[]".ToCharArray())).ToList();
			}
		}

    private static string GetHostDnsSuffix(string fullHostDnsName)
    {
      // A host name without a dot has no suffix and yields an empty string.
      if (!fullHostDnsName.Contains("."))
      {
        return string.Empty;
      }

      // Drops the first label, for example "mx1.corp.example" gives "corp.example".
      return fullHostDnsName.Substring(fullHostDnsName.IndexOf(".") + 1);
    }

    public ICollection<string> InternalDomains { get; set; }

    public ICollection<string> ExternalIpAddresses { get; set; }
  }
}

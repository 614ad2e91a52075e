/*
 * Plain message shapes for talking to a meeting client. Their public fields become the JSON
 * property names when serialized with Json.NET. They cover a shown or hidden text message, a
 * connect message carrying protocol version 1.0, and a Teams agent registration and request pair.
 */
using System.Diagnostics.Eventing.Reader;
using System.Security.Principal;
using Newtonsoft.Json;
using Crestron.Net.Socket;
using Crestron.Net.Utils;
using System.Net.Security;
using System.Net.WebSockets;

namespace Crestron.UtsSlaveMgr
{
	public class SkypeMessage
	{
		public string message;
		public bool show;

		/// <summary>
		/// The show flag defaults to true.
		/// </summary>
		public SkypeMessage(string message)
		{
			this.message = message;
			this.show = true;
		}

		public SkypeMessage(string message, bool show)
		{
			this.message = message;
			this.show = show;
		}
	}

	public class SkypeConnectMessage
	{
		public string message;
		public double protocolVersion;

		public SkypeConnectMessage()
		{
			message = "Connect";
			protocolVersion = 1.0;
		}
	}

	public class TeamsAgentParameters
	{
		public string name;
		public string version;

		public TeamsAgentParameters(string name, string version)
		{
			this.name = name;
			this.version = version;
		}
	}

	public class TeamsAgentConnectMessage
	{
		public string id;
		public string request;
		public TeamsAgentParameters parameters;

		/// <summary>
		/// Fixed registration request with id 98765, a fixed agent name and version "0".
		/// </summary>
		public TeamsAgentConnectMessage()
		{
			this.id = "98765";
			this.request = "Register";
			this.parameters = new TeamsAgentParameters("Crestron OEM Agent", "0");
		}
	}

	public class TeamsAgentMessage
	{
		public string id;
		public string request;

		public TeamsAgentMessage(string id, string request)
		{
			this.id = id;
			this.request = request;
		}
	}
}

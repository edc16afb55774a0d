/*
 * Exception for resolver errors that stores its text, reason, values and call info in Data, with
 * the reason also used as the message.
 */
using System;

namespace Ralnevan.Scripting.Shared.Rendering
{
	public class ResolverException : ApplicationException
	{
		public ResolverException(string errorText, string reason, string[] values, string callInfo)
			: base(reason)
		{
			Data.Add("ErrorText", errorText);
			Data.Add("Reason", reason);
			// The values go under the key "Value", the same key the Values property reads back.
			Data.Add("Value", values);
			Data.Add("CallInfo", callInfo);
		}

		public string ErrorText
		{
			get { return (string)Data["ErrorText"]; }
		}

		public string Reason
		{
			get { return (string)Data["Reason"]; }
		}

		public string[] Values
		{
			get { return (string[])Data["Value"]; }
		}

		public string CallInfo
		{
			get { return (string)Data["CallInfo"]; }
		}
	}
}

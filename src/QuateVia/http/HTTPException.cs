/*
 * Message-only exception the downloaders throw when Content-Length cannot be parsed.
 */
using System;

namespace QuateVia.http {
	public class HTTPException : Exception {

		public HTTPException(string message) : base(message)
		{
			
		}
		
	}
}

/*
 * Static holder for a version string constant and a private default FromTo value.
 */
using System;
using Soneta.Types;

namespace talsaDex
{
	public static class Tools
	{
		public const string Version = "1.0";
		private static FromTo _ft = default(FromTo);
	}
}

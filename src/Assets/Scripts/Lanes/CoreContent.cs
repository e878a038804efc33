/*
 * Holds the single parsed content for the whole app. LoadContent parses text only while Downloaded
 * is false, and Invalidate lets the next LoadContent parse again.
 */
using System.Collections.Generic;

namespace Lanes {
public static class CoreContent {
	static Common.ContentParser parser = null;

	public static Common.ContentParser ContentParser {
		get { return parser; }
	}

	public static Dictionary<string, Messages.UnitDescription> Units {
		get { return parser.units; }
	}

	public static bool Downloaded {
		get;
		private set;
	}

	public static void LoadContent(string text) {
		if( !Downloaded ) {
			parser = new Common.ContentParser(text);
			Downloaded = true;
		}
	}

	/// <summary>
	/// The old parser stays readable through ContentParser and Units until the next LoadContent
	/// replaces it.
	/// </summary>
	public static void Invalidate() {
		Downloaded = false;
	}
}
}

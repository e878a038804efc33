using System;
using System.Diagnostics;
namespace Lanes
{
	/// <summary>
	/// The debugger shows the id with its action type.
	/// </summary>
	[DebuggerDisplay("{id}({action})")]
	public class TutorialStep
	{
		public string id;
		public string tutorial_id;
		public string action;			// Action: type of step: message, coach_marks...
		public string param;			// Parameter for this action
		public string text;				// String for chat-bubble message
	}
}

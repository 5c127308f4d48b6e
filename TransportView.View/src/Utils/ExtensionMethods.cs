/*
 * Helpers to cancel a grid's new-row edit and to join an exception chain into one message.
 */
using System;
using System.Text;
using DevExpress.Xpf.Grid;

namespace TransportView.View.Utils
{
	public static class ExtensionMethods
	{
		public static void CancelAddNewRow(this GridViewBase view)
		{
			view.CancelRowEdit();
			view.MoveFirstRow();
		}

		public static string FormatExceptionMessage(this Exception ex)
		{
			string message = ex.Message.Trim();
			var sb = new StringBuilder(message.EndsWith(".") ? message : message + ".");
			// Each inner message is trimmed, given a closing period and added after a space, so
			// "Failed" with inner "Timeout." becomes "Failed. Timeout."
			while ((ex = ex.InnerException) != null)
			{
				message = ex.Message.Trim();
				sb.Append(" " + (message.EndsWith(".") ? message : message + "."));
			}
			return sb.ToString();
		}
	}
}

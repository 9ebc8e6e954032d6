/*
 * Shares one process-wide status message through a mutable static field.
 */
using UnityEngine;

public class GlobalStatus
{
	public static string STATUS_MESSAGE = string.Empty;


}//C>GlobalStatus;

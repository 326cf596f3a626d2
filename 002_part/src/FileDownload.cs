/*
 * Pairs a downloaded string payload with an unsigned integer timestamp.
 */
using UnityEngine;

public class FileDownload
{
	public uint		timestamp;
	public string 	data;
}

/*
 * Holds one list of active rockets that is created with each instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShareInfoRocket
{
	public List<BoardRocket> Active = new List<BoardRocket>();
}

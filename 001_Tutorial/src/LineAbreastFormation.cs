using System;
using UnityEngine;

/// <summary>
/// Lines the members up beside the leader, across its facing.
/// </summary>
public class LineAbreastFormation : Formation
{
	public override void Arrange()
	{
		throw new NotImplementedException();
	}
}

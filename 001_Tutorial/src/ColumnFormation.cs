/*
 * A Formation whose Arrange override does nothing.
 */
using UnityEngine;

public class ColumnFormation : Formation
{
    public override void Arrange()
    {
    }
}

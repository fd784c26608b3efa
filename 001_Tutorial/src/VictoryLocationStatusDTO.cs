/*
 * Holds one victory location's 16-bit id and its current state, as carried by SimResultsMessage.
 */
using UnityEngine;
using System;

public class VictoryLocationStatusDTO
{
    public VictoryLocationStatusDTO()
    {

    }

    public UInt16 VictoryLocationId { get; set; }

    public VictoryLocation.VictoryState CurrentState { get; set; }
}

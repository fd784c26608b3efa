/*
 * Bundles everything computed for one turn into a single message: crater records, ten lists of
 * per-object snapshot messages, one explosion snapshot message and the simulation results. Write
 * emits each list as a 16-bit count followed by each item's own payload, and Read rebuilds them
 * with matching loops in the identical order, so the two method bodies must be changed together.
 * No type marker is written for the nested messages; each block's type is implied by its position
 * in the sequence. The explosion and results messages carry no count and are always present
 * exactly once, at the end.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class TurnCalculatedMessage : NetworkMessage
{
    /// <summary>
    /// Every list and both single messages are created here because Read only appends to or reads
    /// into them and Write dereferences each one; setting any of them to null would make Write
    /// throw.
    /// </summary>
    public TurnCalculatedMessage()
    {

        PosSnapsMsgs = new List<SimObjectPositionSnapshotsMessage>();

        BehSnapsMsgs = new List<SimObjectBehaviorStateSnapshotsMessage>();

        RadioSnapsMsgs = new List<SimObjectRadioSnapshotsMessage>();

        DamageSnapsMsgs = new List<SimObjectDamageSnapshotsMessage>();

        VoiceSnapsMsgs = new List<SimObjectVoiceSnapshotsMessage>();

        ImpactSnapsMsgs = new List<SimObjectImpactSnapshotsMessage>();

        LaunchesMsgs = new List<SimObjectLaunchesMessage>();

        ShotSnapsMsgs = new List<SimObjectShotSnapshotsMessage>();

        TurretSnapsMsgs = new List<SimObjectTurretAngleSnapshotsMessage>();

        VisSnapsMsgs = new List<SimObjectVisibilitySnapshotsMessage>();

        ExMsg = new SimObjectExplosionSnapshotsMessage();
        SimResultsMsg = new SimResultsMessage();
        CraterMessages = new List<CraterMessage>();
    }

    public List<SimObjectPositionSnapshotsMessage> PosSnapsMsgs { get; set; }

    public List<SimObjectBehaviorStateSnapshotsMessage> BehSnapsMsgs { get; set; }

    public List<SimObjectRadioSnapshotsMessage> RadioSnapsMsgs { get; set; }

    public List<SimObjectDamageSnapshotsMessage> DamageSnapsMsgs { get; set; }

    public List<SimObjectVoiceSnapshotsMessage> VoiceSnapsMsgs { get; set; }

    public List<SimObjectImpactSnapshotsMessage> ImpactSnapsMsgs { get; set; }

    public List<SimObjectLaunchesMessage> LaunchesMsgs { get; set; }

    public List<SimObjectShotSnapshotsMessage> ShotSnapsMsgs { get; set; }

    public List<SimObjectTurretAngleSnapshotsMessage> TurretSnapsMsgs { get; set; }

    public List<SimObjectVisibilitySnapshotsMessage> VisSnapsMsgs { get; set; }

    public SimObjectExplosionSnapshotsMessage ExMsg { get; set; }
    /// <summary>
    /// Reading this message also reads SimResultsMsg, whose Read updates the total simulation time
    /// in BattleGlobals as a side effect.
    /// </summary>
    public SimResultsMessage SimResultsMsg { get; set; }
    public List<CraterMessage> CraterMessages { get; set; }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.TurnCalculatedMessage; }
    }

    public override void Write(BinaryWriter writer)
    {
        // craters first, because we need to re-draw them before pos snapshots,
        // which can cause shots to disappear
        writer.Write((UInt16)CraterMessages.Count);
        foreach (var c in CraterMessages)
        {
            c.Write(writer);
        }

        // Position snapshots follow the craters; from here on each list has the same shape, a
        // 16-bit count then the items, so a list longer than 65535 would corrupt the counts the
        // reader relies on.
        writer.Write((UInt16)PosSnapsMsgs.Count);
        foreach (var m in PosSnapsMsgs)
        {
            m.Write(writer);
        }

        writer.Write((UInt16)BehSnapsMsgs.Count);
        foreach (var m in BehSnapsMsgs)
        {
            m.Write(writer);
        }

        writer.Write((UInt16)RadioSnapsMsgs.Count);
        foreach (var m in RadioSnapsMsgs)
        {
            m.Write(writer);
        }

        writer.Write((UInt16)DamageSnapsMsgs.Count);
        foreach (var m in DamageSnapsMsgs)
        {
            m.Write(writer);
        }

        writer.Write((UInt16)VoiceSnapsMsgs.Count);
        foreach (var m in VoiceSnapsMsgs)
        {
            m.Write(writer);
        }

        writer.Write((UInt16)ImpactSnapsMsgs.Count);
        foreach (var m in ImpactSnapsMsgs)
        {
            m.Write(writer);
        }

        writer.Write((UInt16)LaunchesMsgs.Count);
        foreach (var m in LaunchesMsgs)
        {
            m.Write(writer);
        }

        // Shot snapshots come after launches; a reader that swapped any two of these blocks would
        // misread every byte that follows.
        writer.Write((UInt16)ShotSnapsMsgs.Count);
        foreach (var m in ShotSnapsMsgs)
        {
            m.Write(writer);
        }

        writer.Write((UInt16)TurretSnapsMsgs.Count);
        foreach (var m in TurretSnapsMsgs)
        {
            m.Write(writer);
        }

        writer.Write((UInt16)VisSnapsMsgs.Count);
        foreach (var m in VisSnapsMsgs)
        {
            m.Write(writer);
        }

        // These two are written unconditionally and without a count, so the reader must call Read
        // on exactly one of each after the last list.
        ExMsg.Write(writer);
        SimResultsMsg.Write(writer);
    }

    public override void Read(BinaryReader reader)
    {
        // Items are added to the lists built in the constructor, so decoding into an instance that
        // already holds data appends rather than replaces.
        var count = reader.ReadUInt16();
        for (var i = 0; i < count; i++)
        {
            var m = new CraterMessage();
            m.Read(reader);
            CraterMessages.Add(m);
        }

        // The same count variable is reused for every section, each time reloaded from the stream
        // just before its loop.
        count = reader.ReadUInt16();
        for (var i = 0; i < count; i++)
        {
            var m = new SimObjectPositionSnapshotsMessage();
            m.Read(reader);
            PosSnapsMsgs.Add(m);
        }

        count = reader.ReadUInt16();
        for (var i = 0; i < count; i++)
        {
            var m = new SimObjectBehaviorStateSnapshotsMessage();
            m.Read(reader);
            BehSnapsMsgs.Add(m);
        }

        count = reader.ReadUInt16();
        for (var i = 0; i < count; i++)
        {
            var m = new SimObjectRadioSnapshotsMessage();
            m.Read(reader);
            RadioSnapsMsgs.Add(m);
        }

        count = reader.ReadUInt16();
        for (var i = 0; i < count; i++)
        {
            var m = new SimObjectDamageSnapshotsMessage();
            m.Read(reader);
            DamageSnapsMsgs.Add(m);
        }

        count = reader.ReadUInt16();
        for (var i = 0; i < count; i++)
        {
            var m = new SimObjectVoiceSnapshotsMessage();
            m.Read(reader);
            VoiceSnapsMsgs.Add(m);
        }

        count = reader.ReadUInt16();
        for (var i = 0; i < count; i++)
        {
            var m = new SimObjectImpactSnapshotsMessage();
            m.Read(reader);
            ImpactSnapsMsgs.Add(m);
        }

        count = reader.ReadUInt16();
        for (var i = 0; i < count; i++)
        {
            var m = new SimObjectLaunchesMessage();
            m.Read(reader);
            LaunchesMsgs.Add(m);
        }

        count = reader.ReadUInt16();
        for (var i = 0; i < count; i++)
        {
            var m = new SimObjectShotSnapshotsMessage();
            m.Read(reader);
            ShotSnapsMsgs.Add(m);
        }

        count = reader.ReadUInt16();
        for (var i = 0; i < count; i++)
        {
            var m = new SimObjectTurretAngleSnapshotsMessage();
            m.Read(reader);
            TurretSnapsMsgs.Add(m);
        }

        count = reader.ReadUInt16();
        for (var i = 0; i < count; i++)
        {
            var m = new SimObjectVisibilitySnapshotsMessage();
            m.Read(reader);
            VisSnapsMsgs.Add(m);
        }

        // ExMsg and SimResultsMsg are read into the instances created in the constructor, not new
        // ones.
        ExMsg.Read(reader);
        SimResultsMsg.Read(reader);
    }
}

/*
 * Defines a message carrying projectile launches for one simulation object. Each launch holds a
 * direction, a launch position, end and launch simulation times, a zip-by time, a speed and a
 * weapon id. After the ushort id and ushort count, Write emits each launch field in a fixed order.
 * Read reconstructs them in that order using ReadVec3 for the two vectors.
 */
using System.Collections.Generic;
using System.IO;

public class SimObjectLaunchesMessage : NetworkMessage
{
    public SimObjectLaunchesMessage()
    {
        Launches = new List<ProjectileLaunch>();
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.SimObjectLaunches; }
    }

    public int SimulationObjectId
    {
        get;
        set;
    }

    public List<ProjectileLaunch> Launches
    {
        get;
        set;
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((ushort)SimulationObjectId);
        writer.Write((ushort)Launches.Count);
        foreach (var launch in Launches)
        {
            // Direction comes before LaunchPosition on the wire. Read must decode them in that
            // order, or the two vectors swap.
            writer.Write(launch.Direction.x);
            writer.Write(launch.Direction.y);
            writer.Write(launch.Direction.z);
            writer.Write(launch.LaunchPosition.x);
            writer.Write(launch.LaunchPosition.y);
            writer.Write(launch.LaunchPosition.z);
            writer.Write(launch.EndSimulationTime);
            writer.Write(launch.LaunchSimulationTime);
            writer.Write(launch.PreviousZipByTime);
            writer.Write(launch.Speed);
            // Read consumes exactly one byte here, so WeaponId has to serialize as a single byte
            // for the 41-byte record to stay aligned.
            writer.Write(launch.WeaponId);
        }
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        var count = reader.ReadUInt16();
        for (int i = 0; i < count; ++i)
        {
            ProjectileLaunch launch = new ProjectileLaunch();
            launch.Direction = ReadVec3(reader);
            launch.LaunchPosition = ReadVec3(reader);
            launch.EndSimulationTime = reader.ReadSingle();
            launch.LaunchSimulationTime = reader.ReadSingle();
            launch.PreviousZipByTime = reader.ReadSingle();
            launch.Speed = reader.ReadSingle();
            launch.WeaponId = reader.ReadByte();
            Launches.Add(launch);
        }
    }
}

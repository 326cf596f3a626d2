/// <summary>
/// Five mount point kinds with implicit values 0 for TURRET to 4 for WALL_VERTICAL.
/// </summary>
public enum CameraMountPointType {TURRET, DEFENSE_BUILDING, SUPPLY_BUILDING, WALL_HORIZONTAL,WALL_VERTICAL};

/// <summary>
/// How a CameraMover places the camera during its step; the values follow CameraMover's switch.
/// </summary>
public enum SpawnKind
{
    PositionFixed,
    PositionToFixed,
    PositionDynamic,
    PositionToDynamic,
    PositionDynamicChaser,
    PositionToDynamicChaser,
    PositionDynamicTarget,
    PositionToDynamicTarget,
    PositionDynamicOpponentClosestToTarget,
    PositionToDynamicOpponentClosestToTarget,
    PositionUnchanged
}

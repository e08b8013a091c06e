/// <summary>
/// Three choices of how a vehicle's path is found.
/// </summary>
public enum VehiclePathType
{
	None,
	Internal,
	AStar
}

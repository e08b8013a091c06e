/// <summary>
/// Three choices of how a friendly AI's path is found.
/// </summary>
public enum FriendlyPathType { None, Internal, AStar }

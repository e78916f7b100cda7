namespace ULauncher.Models;

/// <summary>
/// Represents a world object.
/// </summary>
public class WorldObject
{
    /// <summary>
    /// The name of the world object.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The address of the world object.
    /// </summary>
    public string Address { get; set; } = string.Empty;

    /// <summary>
    /// Leaves Name and Address as empty strings rather than null.
    /// </summary>
    public WorldObject()
    {
    }

    /// <summary>
    /// Assigns the arguments as given, so a null here replaces the empty-string default.
    /// </summary>
    public WorldObject(string name, string address)
    {
        Name = name;
        Address = address;
    }
}

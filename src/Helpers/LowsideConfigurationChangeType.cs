namespace Jalridex.Mddso.Api.Helpers;

/// <summary>
/// Represents the types of changes that can occur in an lowside configuration.
/// </summary>
public enum LowsideConfigurationChangeType
{
    /// <summary>
    /// Indicates that a new configuration item has been added.
    /// </summary>
    Added,
    
    /// <summary>
    /// Indicates that an existing configuration item has been updated.
    /// </summary>
    Updated,
    
    /// <summary>
    /// Indicates that a configuration item has been deleted.
    /// </summary>
    Deleted,
    
    /// <summary>
    /// Indicates that a configuration item has been moved.
    /// </summary>
    Moved
}

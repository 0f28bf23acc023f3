/*
 * Plain enumerations shared by the navigation and control code: navigation caching and direction,
 * application lifecycle state, and the shape, orientation and scroll-direction options for
 * controls. No values are assigned explicitly, so each member's number is its position counted
 * from zero.
 */
namespace Zendanix.Belmerel.XF
{
    public enum NavigationCacheMode
    {
        Disabled,
        Required,
        Enabled
    }

    public enum NavigationMode
    {
        New,
        Back,
        Forward,
        Refresh
    }

    public enum ApplicationExecutionState
    {
        NotRunning,
        Running,
        Suspended,
        Terminated,
        ClosedByUser
    }

}

namespace Zendanix.Belmerel.XF.Controls
{
    public enum IndicatorsShape
    {
        Circle,
        Square
    }

    public enum RotatorViewOrientation
    {
        Horizontal,
        Vertical
    }

    public enum ScrollDirection
    {
        Left,
        Right,
        Up,
        Down
    }
}

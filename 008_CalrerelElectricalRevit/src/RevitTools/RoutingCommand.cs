/*
 * Numbers the routing tools from 0 to 4 with fixed values.
 */
namespace Calrerel.Electrical.Revit.RevitTools
{
    public enum RoutingCommand
    {
        DrawKick = 0,
        DrawOffset = 1,
        ConnectKick = 2,
        ConnectOffset = 3,
        PlaceVerticalStub = 4
    }
}

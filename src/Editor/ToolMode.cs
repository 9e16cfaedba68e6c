/*
 * Names each drawing or selection mode the editor can be in.
 */
namespace Schnapp.Editor;

internal enum ToolMode
{
    None,
    Arrow,
    Rectangle,
    Ellipse,
    Freehand,
    Text,
    Highlighter,
    Pixelate,
    Marker,
    Select
}

/*
 * Declares an empty internal class Conversion with no members.
 */
namespace Siemens.Automation.Conversion.UiPlugin
{
    class Conversion
    {
    }
}

/*
 * Declares an empty internal Parse class within the Parse namespace.
 */
namespace LogovertDesktop.Parse
{
    internal class Parse
    {
    }
}

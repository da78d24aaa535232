/*
 * Declares editing actions and a forward-or-reverse direction as enums.
 */
namespace IPAddressControlLib
{
    internal enum Action
    {
        None = 0,
        Trim = 1,
        Home = 2,
        End = 3
    }

    internal enum Direction
    {
        Forward = 0,
        Reverse = 1
    }
}

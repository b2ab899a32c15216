/*
 * Declares a delegate type that takes one reply string and returns nothing.
 */
namespace PipesServer
{
    public delegate void DelegateMessage(string Reply);
}

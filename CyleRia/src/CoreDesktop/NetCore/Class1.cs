/*
 * Declares an empty public class with no members or behavior.
 */
namespace CoreDesktop.NetCore
{
    public class Class1 { }
}

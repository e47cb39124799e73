// Stand-in for Il2CppSystem, the IL2CPP game's own copy of the .NET base library: its generic List.
namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T> { }
}

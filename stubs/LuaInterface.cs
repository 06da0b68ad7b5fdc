// Stand-in: gives the NLua package (LuaInterface's API) the namespace the Welnerix scripts import.
// LuaFunction is NLua.LuaFunction, aliased in src/Welnerix.csproj.
namespace LuaInterface
{
    public class Lua : NLua.Lua { }
}

// Stand-in for the Boo runtime that converted UnityScript files name: they call nothing of it.
namespace Boo.Lang.Runtime
{
	public static class RuntimeServices { }
}

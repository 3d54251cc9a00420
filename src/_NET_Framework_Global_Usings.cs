#if NETFRAMEWORK
global using System.Runtime.CompilerServices;
#endif

#nullable enable annotations

global using System.Runtime.CompilerServices;
global using MethodImplOptions = System.Runtime.CompilerServices.MethodImplOptions;

#nullable enable annotations

global using System.Runtime.CompilerServices;

/*
 * Records pairing action ids with the FMOD event paths they play.
 */
using System.Collections.Generic;

namespace QuietToilet.Core;

public sealed record ActionSound(int ActionId, IReadOnlyList<string> Names, string FmodPath);

public sealed record VoiceSound(int ActionId, string FmodPath);

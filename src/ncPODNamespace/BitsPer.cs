namespace ncPODNamespace {
  /// <summary>
  /// Bit counts used by Buffer's shifts.
  /// </summary>
  internal class BitsPer {
    internal const int BYTE = 8;
  }
}

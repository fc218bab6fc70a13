/// <summary>
/// Holds the module's name as a compile-time constant for shared use.
/// </summary>
struct Defines {
  public const string ModuleName = "DMMS";
}

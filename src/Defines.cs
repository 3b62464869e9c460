/// <summary>
/// Holds a single string constant naming the module.
/// </summary>
struct Defines {
      public const string ModuleName = "AUTOLOGUPLOAD";

}

using System;

namespace Lanmerel.Keep.WebApi.Model
{
  /// <summary>
  /// Each type is a distinct bit, so several can combine; 0x1 | 0x4 means Type1 and Type3.
  /// </summary>
  [Flags]
  public enum HolidayExceptionTypes
  {
    None = 0,
    Type1 = 0x1,
    Type2 = 0x2,
    Type3 = 0x4,
    Type4 = 0x8,
    Type5 = 0x10,
    Type6 = 0x20,
    Type7 = 0x40,
    Type8 = 0x80,
    // Names other parts of the product use for these values.
    Holiday = Type1
  }
}

namespace Lanmerel.Keep.WebApi.Model
{
  public enum AspectRatioSettings
  {
    Uniform,
    Fill,
    UniformFill,
    None
  }

}

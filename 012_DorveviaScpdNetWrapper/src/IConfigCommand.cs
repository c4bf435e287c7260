namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Marks a configuration command record that SCPConfig.scpCfgCmndEx marshals into a CFG_CMND
    /// buffer. The records are classes, so a caller can stamp fields on the object it queued.
    /// </summary>
    public interface IConfigCommand
    {
    }
}

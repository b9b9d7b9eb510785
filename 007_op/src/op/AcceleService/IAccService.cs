using op.AcceleService.Model;

namespace op.AcceleService
{
    /// <summary>
    /// An accelerator engine: Start with its config, Stop to undo what it set up.
    /// </summary>
    public interface IAccService
    {
        AccStartStatus Start(IAccConfig config);
        void Stop();
    }
}

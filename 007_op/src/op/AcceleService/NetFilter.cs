using op.AcceleService.Controller;
using op.AcceleService.Model;

namespace op.AcceleService
{
    /// <summary>
    /// The process-filter engine (WFP mode): the chosen processes' traffic goes to the nodes' local redirectors.
    /// </summary>
    public class NetFilter : IAccService
    {
        public NFController NF { get; } = new NFController();

        public AccStartStatus Start(IAccConfig config) => NF.Start((NetFilterConfig)config);

        public void Stop() => NF.Stop();
    }
}

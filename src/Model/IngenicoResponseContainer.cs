/*
 * Wraps a single response object, which starts as an empty instance rather than null.
 */
namespace TalviBex.Model
{
    public sealed class IngenicoResponseContainer
    {
        public IngenicoResponse IngenicoResponse { get; set; } = new IngenicoResponse();
    }
}

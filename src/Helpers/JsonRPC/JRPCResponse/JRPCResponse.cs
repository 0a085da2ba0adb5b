/*
 * Concrete replies pairing the base response with single or array content.
 */
namespace Garsaza.Net.JsonRPC
{
    public class JRPCResponse<TBody> : BaseJRPCResponse<JRPCContent<TBody>>
    {

    }

    public class JRPCArrayResponse<TBody> : BaseJRPCResponse<JRPCArrayContent<TBody>>
    {

    }
}

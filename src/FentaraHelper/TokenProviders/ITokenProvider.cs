/*
 * Declares two async methods that each take scopes and return a string.
 */
using System.Threading.Tasks;

namespace ObreRel.TokenProviders
{
    public interface ITokenProvider
    {
        Task<string> GetAccessToken(string scopes);

        Task<string> ResetToken(string scopes);
    }
}

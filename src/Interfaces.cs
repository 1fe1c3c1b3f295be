/*
 * Contracts that check a Credentials pair and build a token string from it, so callers need no
 * concrete implementation.
 */
using BradaBex.Models;

namespace BradaBex.Interfaces
{
    public interface ICredentialsValidator
    {
        bool IsValid(Credentials creds);
    }

    public interface ITokenBuilder
    {
        string Build(Credentials creds);
    }
}

namespace BradaBex.Models.Sales
{
}

namespace BradaBex.deliveriesapi
{
}

namespace BradaBex.DraranixBusiness.Models
{
}

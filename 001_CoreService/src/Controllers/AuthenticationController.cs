/*
 * Exposes authentication state over HTTP under api/auth by reading the latest values from an
 * injected authentication service, and starts logins and token requests through it. Each read
 * awaits the first value of one of the service's observables, so a request returns what those
 * streams currently yield instead of waiting for later changes. Login and token failures become
 * problem responses carrying the exception message, while the two plain state reads let exceptions
 * propagate.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CoreService.Abstractions;
using CoreService.Models;
using BradaRio.Shared.Api.Models;
using Grpc.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace CoreService.Controllers
{
    [Route("api/auth")]
    [ApiController]
    public class AuthenticationController : ControllerBase
    {

        private readonly IAuthenticationService _authenticationService;

        public AuthenticationController(IAuthenticationService authenticationService)
        {
            _authenticationService = authenticationService;
        }

        [Route("applicationIdentifier")]
        [HttpGet]
        [ProducesResponseType(typeof(AuthApplicationIdentifierResponse), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetApplicationIdentifierAsync()
        {
            var response = new AuthApplicationIdentifierResponse();

            // FirstAsync takes one value and then unsubscribes; if the sequence completes without
            // producing any value, it throws instead of returning.
            response.ApplicationIdentifier = await _authenticationService.ApplicationIdentifier.FirstAsync();

            return Ok(response);
        }


        [Route("login")]
        [HttpPost]
        [ProducesResponseType(typeof(AuthLoginDto), StatusCodes.Status200OK)]
        public async Task<IActionResult> PostLoginAsync([FromBody] AuthLoginDto dto)
        {

            // A second login while a user is already logged in is refused with 400 before the
            // service's login is called.
            var isLoggedIn = await _authenticationService.UserIsLoggedIn.FirstAsync();

            if (isLoggedIn)
            {
                return BadRequest();
            }

            try
            {
                await _authenticationService.Login(dto.MasterUsername, dto.CompanyAccountNumber).ConfigureAwait(continueOnCapturedContext:false);

                var response = new AuthLoginDto();

                // The reply is read back from the service after the login completes, so it shows
                // the values the service now holds rather than an echo of the request body.
                response.MasterUsername = await _authenticationService.MasterUsername.FirstAsync();

                response.CompanyAccountNumber = await _authenticationService.CompanyAccountNumber.FirstAsync();

                return Ok(response);

            } catch (Exception ex)
            {
                return Problem(ex.Message);
            }
        }

        [Route("login")]
        [HttpGet]
        [ProducesResponseType(typeof(AuthLoginDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesErrorResponseType(typeof(void))]
        public async Task<IActionResult> GetLoginAsync()
        {
            var isLoggedIn = await _authenticationService.UserIsLoggedIn.FirstAsync();

            // When no user is logged in, the reply is 404, which the attributes declare with an
            // empty error body.
            if (!isLoggedIn)
            {
                return NotFound();
            }

            var response = new AuthLoginDto();

            response.MasterUsername = await _authenticationService.MasterUsername.FirstAsync();

            response.CompanyAccountNumber = await _authenticationService.CompanyAccountNumber.FirstAsync();

            return Ok(response);
        }

        [Route("token")]
        [HttpGet]
        [ProducesResponseType(typeof(AuthApplicationIdentifierResponse), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetToken()
        {
            try
            {
                var (accessToken, expiresAt) = await _authenticationService.GetAccessToken().ConfigureAwait(continueOnCapturedContext:false);

                return Ok(new TokenDto { AccessToken = accessToken, ExpiresAtUtc = expiresAt});
            } catch (Exception ex)
            {
                return Problem(ex.Message);
            }
        }
    }
}

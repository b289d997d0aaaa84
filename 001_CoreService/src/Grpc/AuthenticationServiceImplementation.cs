/*
 * Serves authentication state to gRPC clients as long-lived server streams, and forwards token
 * requests and logins to the same injected service. Every stream method follows one pattern:
 * subscribe to one of the service's observables, turn each value into an asynchronous write, run
 * those writes one at a time, then hold the call open until the client cancels. Disposing the
 * subscription in a finally block detaches the call from the observable once the call ends. The
 * unary methods pass exceptions from the service straight to the gRPC runtime.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CoreService.Grpc;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace CoreService.Grpc
{
    public class AuthenticationServiceImplementation : AuthenticationService.AuthenticationServiceBase
    {
        private readonly Abstractions.IAuthenticationService _authenticationService;

        public AuthenticationServiceImplementation(Abstractions.IAuthenticationService authenticationService)
        {
            _authenticationService = authenticationService;
        }

        public override async Task StreamUserIsLoggedIn(Empty request, IServerStreamWriter<BoolValue> responseStream, ServerCallContext context)
        {
            // Each write is wrapped in FromAsync and the writes are joined with Concat, so a new
            // write starts only after the previous one finishes, because a server stream writer
            // allows only one pending write at a time. Values that arrive in the meantime queue in
            // order. A failed write ends the sequence with an error, and the error handler aborts
            // the underlying HTTP connection.
            var subscription = _authenticationService.UserIsLoggedIn
                .Select(value => Observable.FromAsync(async () =>
                {
                    await responseStream.WriteAsync(new BoolValue{Value = value}).ConfigureAwait(continueOnCapturedContext:false);
                    return System.Reactive.Unit.Default;
                }))
                .Concat()
                .Subscribe(_ => { }, _ => context.GetHttpContext().Abort());

            try
            {
                // The delay never completes on its own, so the method ends only when the call's
                // cancellation token fires. The resulting cancellation exception leaves the method
                // after the finally block has run.
                await Task.Delay(System.Threading.Timeout.InfiniteTimeSpan, context.CancellationToken).ConfigureAwait(continueOnCapturedContext:false);
            }
            finally
            {
                subscription?.Dispose();
            }

        }

        public override async Task StreamMasterUsername(Empty request, IServerStreamWriter<StringValue> responseStream,ServerCallContext context)
        {
            var subscription = _authenticationService.MasterUsername
                .Select(value => Observable.FromAsync(async () =>
                {
                    // Protobuf string fields do not accept null, so a null name is sent as an
                    // empty string.
                    await responseStream.WriteAsync(new StringValue{Value = value ?? string.Empty}).ConfigureAwait(continueOnCapturedContext:false);
                    return System.Reactive.Unit.Default;
                }))
                .Concat()
                .Subscribe(_ => { }, _ => context.GetHttpContext().Abort());

            try
            {
                await Task.Delay(System.Threading.Timeout.InfiniteTimeSpan, context.CancellationToken).ConfigureAwait(continueOnCapturedContext:false);
            }
            finally
            {
                subscription?.Dispose();
            }
        }

        public override async Task StreamCompanyAccountNumber(Empty request, IServerStreamWriter<StringValue> responseStream, ServerCallContext context)
        {
            var subscription = _authenticationService.CompanyAccountNumber
                .Select(value => Observable.FromAsync(async () =>
                {
                    await responseStream.WriteAsync(new StringValue{Value = value ?? string.Empty }).ConfigureAwait(continueOnCapturedContext:false);
                    return System.Reactive.Unit.Default;
                }))
                .Concat()
                .Subscribe(_ => { }, _ => context.GetHttpContext().Abort());

            try
            {
                await Task.Delay(System.Threading.Timeout.InfiniteTimeSpan, context.CancellationToken).ConfigureAwait(continueOnCapturedContext:false);
            }
            finally
            {
                subscription?.Dispose();
            }
        }

        public override async Task StreamApplicationIdentifier(Empty request, IServerStreamWriter<StringValue> responseStream, ServerCallContext context)
        {
            var subscription = _authenticationService.ApplicationIdentifier
                .Select(value => Observable.FromAsync(async () =>
                {
                    await responseStream.WriteAsync(new StringValue{Value = value ?? string.Empty }).ConfigureAwait(continueOnCapturedContext:false);
                    return System.Reactive.Unit.Default;
                }))
                .Concat()
                .Subscribe(_ => { }, _ => context.GetHttpContext().Abort());

            try
            {
                await Task.Delay(System.Threading.Timeout.InfiniteTimeSpan, context.CancellationToken).ConfigureAwait(continueOnCapturedContext:false);
            }
            finally
            {
                subscription?.Dispose();
            }
        }

        public override async Task<GetAccessTokenReponse> GetAccessToken(Empty request, ServerCallContext context)
        {
            // The service returns the token and its expiry as a pair, and the expiry is converted
            // to a protobuf Timestamp for the reply.
            var (token, validUntil) = await _authenticationService.GetAccessToken().ConfigureAwait(continueOnCapturedContext:false);
            return new GetAccessTokenReponse {AccessToken = token, ExpiresAt = validUntil.ToTimestamp()};
        }

        public override async Task<Empty> Login(LoginRequest request, ServerCallContext context)
        {
            await _authenticationService.Login(request.MasterUsername, request.CompanyAccountNumber).ConfigureAwait(continueOnCapturedContext:false);
            return new Empty();
        }
    }
}

/*
 * Checks that an API helper refuses a builder missing one setting and accepts it once that setting
 * is added.
 */
using System;
using Xunit;

namespace Dratalor.API.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void MissingSettingThrowsItsMessageAndCompleteSettingsGiveAHelper()
        {
            var builder = new APIParametersBuilder()
                .OAuthVersion(EOAuthVersion.V1_0)
                .ConsumerKey("key")
                .ConsumerSecret("secret")
                .SignatureMethod(ESignatureMethod.HMACSHA1)
                .RequestTokenHttpMethod(EHttpMethod.GET)
                .AccessTokenHttpMethod(EHttpMethod.GET)
                .PostTransactionHttpMethod(EHttpMethod.GET)
                .OAuthCallBackUri(new Uri("http://localhost/callback"))
                .RequestTokenBaseUri(new Uri("http://localhost/request_token"))
                .AccessTokenBaseUri(new Uri("http://localhost/access_token"))
                .PostTransactionBaseUri(new Uri("http://localhost/post_transaction"));

            // Every setting except the DrataLor callback URI is set above, so construction must
            // fail with a message naming that one setting.
            var exception = Assert.Throws<InvalidOperationException>(() => new APIHelper<APIParametersBuilder>(builder));
            Assert.Equal("drataLorCallBackUri is required", exception.Message);

            // The return value is discarded, so the next construction sees the URI only if this
            // call changes the builder it was called on.
            builder.DrataLorCallBackUri(new Uri("http://localhost/dratalor_callback"));
            Assert.NotNull(new APIHelper<APIParametersBuilder>(builder));
        }
    }
}

using Xunit;

namespace Branevan.Tests
{
    /// <summary>
    /// The checks the sign-in and sign-up dialogs make before they return (SignInDialog's OK):
    /// the e-mail (trimmed, lower case), the password and, signing up, its confirmation.
    /// </summary>
    public class DataChecksTests
    {
        [Fact]
        public void AGoodAddressAndPasswordPass()
        {
            Assert.True(DataChecks.CheckEmail("anna@example.com"));
            Assert.True(DataChecks.CheckPassword("secret"));
            Assert.True(DataChecks.CheckPassword("secret", "secret"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("   ")]
        [InlineData("anna.example.com")]
        [InlineData("anna@example")]
        public void AnEmptyOrMalformedAddressIsRefused(string email)
        {
            Assert.False(DataChecks.CheckEmail(email));
        }

        [Fact]
        public void AnEmptyOrUnconfirmedPasswordIsRefused()
        {
            Assert.False(DataChecks.CheckPassword(""));
            Assert.False(DataChecks.CheckPassword("", ""));
            Assert.False(DataChecks.CheckPassword("secret", "Secret"));
        }
    }
}

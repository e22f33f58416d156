/*
 * Checks the address validation a Connection reports through its indexer, and when the OK command
 * of the edit view model is enabled as fields on the same Connection object change.
 */
using pelvaZa.Models;
using pelvaZa.ViewModels;
using System.Collections.Generic;
using Xunit;

namespace pelvaZa.Tests
{
    public class ConnectionRulesTests
    {
        [Fact]
        public void AddressesMustBeHttpAndOkNeedsALookedUpVersionOrAWebOffice()
        {
            var connection = new Connection { ServerAddress = "ftp://127.0.0.1/", WebOfficeAddress = "https://web.example/" };
            Assert.NotEmpty(connection["ServerAddress"]);
            Assert.Empty(connection["WebOfficeAddress"]);

            var model = new EditConnectionViewModel(connection, new HashSet<string>());
            connection.ServerAddress = "http://127.0.0.1:8080/resto";
            connection.Title = "Ресторан";
            // With a valid server address and a title set, OK stays disabled until Version is set.
            Assert.False(model.OkCommand.CanExecute(null));
            connection.Version = "9.4.1";
            Assert.True(model.OkCommand.CanExecute(null));

            // Clearing the server address keeps OK enabled because the web office address remains,
            // while clearing the title disables it.
            connection.ServerAddress = null;
            Assert.True(model.OkCommand.CanExecute(null));
            connection.Title = null;
            Assert.False(model.OkCommand.CanExecute(null));
        }
    }
}

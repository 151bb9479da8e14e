/*
 * Checks NotificationsBffResponseDeserializer as a System.Text.Json converter: for a type 2
 * notification it keeps the message text and the pop-up's completed-entity payload but drops user
 * stats, and an unknown type number throws ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Notification.Api;
using Xunit;

namespace Sydenor.Tests.Backend.Notification
{
    public class NotificationsBffResponseDeserializerTests
    {
        private static List<NotificationContractData> Read(string json)
        {
            // Case-insensitive names let the camelCase JSON bind to the contract properties before
            // the converter under test is added.
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            options.Converters.Add(new NotificationsBffResponseDeserializer());
            return JsonSerializer.Deserialize<List<NotificationContractData>>(json, options);
        }

        [Fact]
        public void Keeps_only_the_payload_of_the_notification_type_and_refuses_unknown_types()
        {
            var list = Read("[{\"id\":\"a\",\"type\":2,\"notificationCenter\":{\"message\":\"m\",\"userStats\":{\"distance\":\"5\"}}," +
                            "\"popUp\":{\"title\":\"t\",\"entityCompleted\":{\"coins\":3}}}]");

            Assert.Equal("m", list[0].NotificationCenter.Message);
            // userStats is present in the JSON but reads as null for type 2.
            Assert.Null(list[0].NotificationCenter.UserStats);
            Assert.Equal(3, list[0].PopUp.EntityCompleted.Coins);
            // Type 9 is not a known notification type, so reading the whole list fails.
            Assert.Throws<ArgumentOutOfRangeException>(() => Read("[{\"id\":\"b\",\"type\":9}]"));
        }
    }
}

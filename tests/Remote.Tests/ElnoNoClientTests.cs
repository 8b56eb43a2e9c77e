using System.Collections.Generic;
using System.Net;
using ElnoNo.Api;
using ElnoNo.Client;
using ElnoNo.Model;
using Newtonsoft.Json.Linq;
using Remote.Servers.StandIn;
using Xunit;

namespace Remote.Tests
{
    public class ElnoNoClientTests
    {
        private static ElnoNoServerStandIn NewServer()
        {
            var server = new ElnoNoServerStandIn();
            server.Accounts["anna"] = "secret";
            server.Settings["TILESERVER_UPLOADMAXMB"] = "512";
            return server;
        }

        private static Configuration LogIn(ElnoNoServerStandIn server)
        {
            var rsp = new UserControllerApi(server.BaseAddress).UserControllerLoginWithHttpInfo(new InlineObject("anna", "secret"));
            Assert.Equal(HttpStatusCode.OK, rsp.StatusCode);
            return new Configuration { BasePath = server.BaseAddress, AccessToken = rsp.Data.AccessToken };
        }

        // The hub connector's calls: log in, read the upload limit, register the uploaded files,
        // list the images of a dataset.
        [Fact]
        public void Hub_calls_log_in_read_config_register_and_list_images()
        {
            using (var server = NewServer())
            {
                var config = LogIn(server);

                var settings = new ConfigControllerApi(config).ConfigControllerGetCacheStatsWithHttpInfo().Data;
                Assert.Equal("512", settings["TILESERVER_UPLOADMAXMB"]);

                var model = new RegisterDatasetModel(guid: "d1", name: "cells", description: "run 1",
                    paths: new List<string> { "up/a.czi", "up/a_objects.csv" }, groupName: "g1",
                    registerMode: RegisterDatasetModel.RegisterModeEnum.New);
                var registered = new DatasetControllerApi(config).DatasetControllerRegisterWithHttpInfo(model);
                Assert.Equal(HttpStatusCode.OK, registered.StatusCode);
                Assert.Equal(new[] { "up/a.czi", "up/a_objects.csv" }, server.Datasets["d1"]["paths"].ToObject<string[]>());

                server.Images["d1"] = new List<JObject> { JObject.Parse("{\"id\":\"i7\",\"idInt\":7,\"name\":\"a.czi\",\"sizeX\":640,\"sizeY\":480,\"pSizeX\":0.25,\"pixelType\":\"UINT16\",\"channels\":[{},{}]}") };
                var images = new DatasetImageControllerApi(config).DatasetImageControllerFind("d1");
                var image = Assert.Single(images);
                Assert.Equal(7, image.IdInt);
                Assert.Equal(640m, image.SizeX);
                Assert.Equal(0.25m, image.PSizeX);
                Assert.Equal(Image.PixelTypeEnum.UINT16, image.PixelType);
                Assert.Equal(2, image.Channels.Count);
            }
        }

        public static IEnumerable<object[]> Failures => new[]
        {
            new object[] { "wrong password", 401 },
            new object[] { "no token", 401 },
            new object[] { "unknown dataset", 404 },
            new object[] { "nothing to register", 422 },
        };

        [Theory]
        [MemberData(nameof(Failures))]
        public void Error_answers_throw_ApiException_with_the_status(string failure, int status)
        {
            using (var server = NewServer())
            {
                var ex = Assert.Throws<ApiException>(() =>
                {
                    switch (failure)
                    {
                        case "wrong password":
                            new UserControllerApi(server.BaseAddress).UserControllerLoginWithHttpInfo(new InlineObject("anna", "wrong"));
                            break;
                        case "no token":
                            new ConfigControllerApi(new Configuration { BasePath = server.BaseAddress }).ConfigControllerGetCacheStatsWithHttpInfo();
                            break;
                        case "unknown dataset":
                            new DatasetImageControllerApi(LogIn(server)).DatasetImageControllerFind("nope");
                            break;
                        case "nothing to register":
                            new DatasetControllerApi(LogIn(server)).DatasetControllerRegisterWithHttpInfo(new RegisterDatasetModel(name: "x"));
                            break;
                    }
                });
                Assert.Equal(status, ex.ErrorCode);
            }
        }

        [Fact]
        public void Error_answer_carries_the_server_message()
        {
            using (var server = NewServer())
            {
                var ex = Assert.Throws<ApiException>(() =>
                    new UserControllerApi(server.BaseAddress).UserControllerLoginWithHttpInfo(new InlineObject("anna", "wrong")));
                Assert.Contains("Invalid username or password.", (string)ex.ErrorContent);
            }
        }

        [Fact]
        public void Unreachable_server_throws_ApiException_with_status_0()
        {
            var ex = Assert.Throws<ApiException>(() =>
                new UserControllerApi("http://127.0.0.1:1").UserControllerLoginWithHttpInfo(new InlineObject("anna", "secret")));
            Assert.Equal(0, ex.ErrorCode);
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using CSharpUtils.WebSocketUtils.ProxyDetector;
using CSharpUtils.WebSocketUtils.WebSocketHandler;
using QuaneVik.Models.ZBHandlers;
using Xunit;

namespace Evdeza.Tests
{
    // The gateway connection as App.OnStartup and MainViewModel join it: a WebSocketHandler, the ProtocolHandler made on it,
    // consumers registered by key, INIT SESSION sent from the WebSocketConnected handler, ZB frames taken from HandleBinaryProtocol.
    public class ProtocolHandlerTests : IDisposable
    {
        private sealed class Consumer : IProtocolConsumer
        {
            public BlockingCollection<string> Calls { get; } = new BlockingCollection<string>();
            public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "") => Calls.Add(Protocol + " | " + RemainingProtocolToBeProcessed);
        }

        private const string Init = "INIT SESSION 2\nKEY 123456789\nCLIENT_ID 42\n";
        private readonly LoopbackGateway gateway = new LoopbackGateway();
        private readonly WebSocketHandler webSocketHandler = new WebSocketHandler();
        private readonly ProtocolHandler protocolHandler;
        private readonly BlockingCollection<List<byte>> binary = new BlockingCollection<List<byte>>();

        public ProtocolHandlerTests()
        {
            protocolHandler = new ProtocolHandler(webSocketHandler);
            webSocketHandler.ConfigureWebSocketHandler(gateway.Name, "viewer/ws", 3, new ProxySettings(true));
            webSocketHandler.WebSocketConnected += () => ProtocolHandler.SendProtocolToGateway(Init);
            protocolHandler.HandleBinaryProtocol += binary.Add;
            webSocketHandler.EstablishConnection();
        }

        public void Dispose()
        {
            protocolHandler.TerminateConnection();
            protocolHandler.UnSubscribeEvents();
            gateway.Dispose();
        }

        private string NextLine()
        {
            gateway.Received.TryTake(out string line, 15000);
            return line;
        }

        private static string NextCall(Consumer consumer)
        {
            consumer.Calls.TryTake(out string call, 15000);
            return call;
        }

        [Fact]
        public void OnConnectTheHandlerStartsAndTheLinesSentReachTheGatewayInOrder()
        {
            Assert.Equal(Init, NextLine());
            Assert.True(gateway.RequestedPaths.TryTake(out string path, 1000));
            Assert.Equal("/viewer/ws", path);

            ProtocolHandler.SendProtocolToGateway("REFRESH FORCE_REFRESH");
            Assert.Equal("REFRESH FORCE_REFRESH", NextLine());
        }

        [Fact]
        public void AGatewayLineReachesOnlyTheConsumerOfItsKeyWithTheRestOfTheLine()
        {
            var sharing = new Consumer();
            var connectionLost = new Consumer();
            var attendees = new Consumer();
            protocolHandler.RegisterToProtocol("FWD SHARING_STATUS", sharing);
            protocolHandler.RegisterToProtocol("FWD CONN_LOST_REASON", connectionLost);
            protocolHandler.RegisterToProtocol("ZS", attendees);
            Assert.Equal(Init, NextLine());

            gateway.SendText("FWD SHARING_STATUS 1");
            gateway.SendText("ZS {\"attendees\":[]}");

            Assert.Equal("FWD SHARING_STATUS 1 | 1", NextCall(sharing));
            Assert.Equal("ZS {\"attendees\":[]} | {\"attendees\":[]}", NextCall(attendees));
            Assert.False(sharing.Calls.TryTake(out _, 300));
            Assert.Empty(connectionLost.Calls);
        }

        [Fact]
        public void ALineHandedOverAloneReachesTheConsumerOfItsOwnKey()
        {
            var startTime = new Consumer();
            protocolHandler.RegisterToProtocol("START_TIME", startTime);

            protocolHandler.HandleProtocol("START_TIME 0");

            Assert.Equal("START_TIME 0 | 0", NextCall(startTime));
        }

        [Fact]
        public void ABinaryZBFrameReachesHandleBinaryProtocol()
        {
            Assert.Equal(Init, NextLine());
            byte[] zb = Encoding.ASCII.GetBytes("ZB 4 S 1 0\n").Concat(new byte[] { 0, 255, 10, 7 }).ToArray();

            gateway.SendBinary(zb);

            Assert.True(binary.TryTake(out List<byte> received, 15000));
            Assert.Equal(zb, received);
        }

        [Fact]
        public void AfterTheGatewayDropsAndComesBackTheSessionIsInitialisedAgainAndMessagesFlow()
        {
            var agent = new Consumer();
            protocolHandler.RegisterToProtocol("ATT CONN UP A", agent);
            Assert.Equal(Init, NextLine());

            gateway.DropAndComeBack(1500);

            Assert.Equal(Init, NextLine());
            gateway.SendText("ATT CONN UP A");
            Assert.Equal("ATT CONN UP A | ", NextCall(agent));
            ProtocolHandler.SendProtocolToGateway("PINGGW 17");
            Assert.Equal("PINGGW 17", NextLine());
        }

        [Fact]
        public void APrintPermitForADocumentWithBracesInItsNameIsAcknowledgedToTheGateway()
        {
            Assert.Equal(Init, NextLine());

            new RemotePrintZBHandler(null).HandlePermitProtocol("FT PERMIT PRN 77 9 2048 Budget%20%7B2024%7D.xps - - - %7B%7D");

            string line;
            do line = NextLine(); while (line != null && !line.Contains("FT ID FILE 9 "));
            Assert.Contains("\nFT ID FILE 9 -1 Budget {2024}.xps\nZB END FT 77 1", line);
        }
    }
}

using System.Linq;
using Framework;
using UnityEngine;
using Xunit;
using static Framework.FusionCoreMessageUtil;
using State = Framework.FusionCore.FusionCoreConnectionState;

public class FusionCoreTests
{
    [Fact]
    public void ABaseConnectsOverTcpItsButtonsReachTheClientLedsGoOutAndADropLeavesItDiscovered()
    {
        // The player's FusableVerifierClient asks the server to verify the figure, which is marked genuine.
        LoginTests.LogInOnce();
        Assert.True(Engine.RunUntil(() => NetworkClient.ActiveClient.PlayerNetworkEntity != null));

        var device = new FusionCoreDevice { BatteryMilliVolts = 3700, BatteryPercentage = 80 };
        var signature = Enumerable.Range(0, 48).Select(i => (byte)i).ToArray();
        device.Slots[FusableSlot.Figure] = new FusionCoreDevice.SlotRecord { Id = new FusableId(0, 1, 1, 0), Signature = signature };
        Startup.GenuineToys.Add(new FusableId(0, 1, 1, 0));
        device.Start();

        // With no Bluetooth, the start has added the TCP API to the table.
        var table = FusionCoreBootStrap.Instance.FusionCoreTable;
        int exceptions = 0;
        // A reconnect that the base refuses is logged by the connection itself; nothing else may throw.
        Application.LogCallback countExceptions = (condition, stackTrace, type) => { if (type == LogType.Exception && !condition.Contains("SocketException")) exceptions++; };
        try
        {
            table.StartScanning();
            Figure figure = null;
            Assert.True(Engine.RunUntil(() => (figure = FigureTable.Instance.DiscoveredFigures.FirstOrDefault(f => f.FusionCore.FusionCoreDiscoveredDevice is FusionCoreDiscoveredDeviceTcp)) != null));
            var core = figure.FusionCore;

            // Connect: the figure's EEPROM record is read and verified.
            figure.WantsConnection = true;
            Fusable fusable = null;
            Assert.True(Engine.RunUntil(() => core.TryGetFusable(FusableSlot.Figure, out fusable) && fusable.IsVerified));
            Assert.Equal(signature, figure.EcdsaSignature);

            // A status frame: button 1 is down, and the battery.
            int buttonDown = -1;
            core.OnButtonDown += button => buttonDown = button;
            device.Buttons = FusionCore.SENSOR_BUTTON1_MASK;
            device.SendStatus();
            Assert.True(Engine.RunUntil(() => figure.IsButtonPressed(FigureButton.Button0)));
            Assert.Equal(0, buttonDown);
            Assert.Equal(80, core.BatteryPercentage);
            Assert.Equal(3700, core.BatteryMilliVolts);

            // An LED: three colours, three speeds and the slot, to the figure on the LED channel.
            figure.UpdateFigureLedState(new Color32(255, 128, 0, 255), 1f);
            Assert.True(Engine.RunUntil(() => device.Told(COMMAND_LED_SET).Count == 1));
            var led = device.Told(COMMAND_LED_SET)[0];
            Assert.Equal(CHANNEL_LED, led.Channel);
            Assert.Equal(ROUTING_FIGURE, led.Dest);
            Assert.Equal(new byte[] { 255, 128, 0, 255, 128, 0, 255, 128, 0, 0, 0, 0, 255, 255, 255, 0, 1 }, led.Payload);

            // Letting the base go ends Disconnected: the core is Discovered again.
            figure.WantsConnection = false;
            Assert.True(Engine.RunUntil(() => core.ConnectionState == State.Discovered));

            // The base resets the connection: the core is back to Discovered and frames go on.
            FusionCore.FusionCoreConnectResult? result = null;
            core.Connect(r => result = r);
            Assert.True(Engine.RunUntil(() => result != null));
            Assert.Equal(FusionCore.FusionCoreConnectResult.SUCCESS, result);
            Application.logMessageReceived += countExceptions;
            device.Drop();
            Assert.True(Engine.RunUntil(() => core.ConnectionState == State.Discovered));
            EngineHost.RunUntil(() => false, 100, 1);
            Assert.Equal(State.Discovered, core.ConnectionState);
            Assert.Equal(0, exceptions);

            // A base that is gone refuses the connect, and the caller hears so.
            device.Stop();
            result = null;
            core.Connect(r => result = r);
            Assert.True(Engine.RunUntil(() => result != null));
            Assert.Equal(FusionCore.FusionCoreConnectResult.FAILED_DISCONNECTED, result);
            Assert.Equal(State.Discovered, core.ConnectionState);
        }
        finally
        {
            Application.logMessageReceived -= countExceptions;
            device.Stop();
            Startup.GenuineToys.Clear();
        }
    }

    /// <summary>A base that the table loses, as it does when a bridge that found it is removed, is
    /// Undiscovered: a disconnect has nothing to close and calls back at once; the start's bridge
    /// finds the base again.</summary>
    [Fact]
    public void ALostBaseDisconnectsAtOnceAndTheStartsBridgeFindsItAgain()
    {
        Engine.Boot();
        var table = FusionCoreBootStrap.Instance.FusionCoreTable;
        table.StartScanning();
        System.Func<Figure> tcpFigure = () => FigureTable.Instance.DiscoveredFigures.FirstOrDefault(f => f.FusionCore.FusionCoreDiscoveredDevice is FusionCoreDiscoveredDeviceTcp);
        Assert.True(Engine.RunUntil(() => tcpFigure() != null && tcpFigure().FusionCore.ConnectionState == State.Discovered));
        var core = tcpFigure().FusionCore;

        var bridge = new FusionCoreApiTcp();
        table.AddFusionCoreApi(bridge);
        EngineHost.RunFrames(1);
        table.RemoveFusionCoreApi(bridge);
        Assert.Equal(State.Undiscovered, core.ConnectionState);
        Assert.DoesNotContain(core, table.AllFusionCores);
        bool disconnected = false;
        core.Disconnect(() => disconnected = true);
        Assert.True(disconnected);

        Assert.True(Engine.RunUntil(() => tcpFigure() != null && tcpFigure().FusionCore != core));
        Assert.Equal(State.Discovered, tcpFigure().FusionCore.ConnectionState);
    }
}

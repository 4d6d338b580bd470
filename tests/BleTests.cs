using BLE.Receiver;
using BLE.Sender;
using Project;
using Xunit;

public class BleTests : AppTest
{
    [Fact]
    public void SenderFramesACommandWithItsPayloadAndChecksum()
    {
        Connect();
        BLESender.getInstance().SetServoParameterRequest(0x11, 1, 0);
        object[] call = Calls("_SendData")[0];
        Assert.Equal(Uuid, call[0]);
        Assert.Equal("134C051D" + "3E4E" + "0300" + "110100" + "22", call[1]);
        Assert.Equal(24, call[2]);
    }

    [Fact]
    public void ReplyFrameIsAppliedToTheCurrentProject()
    {
        Connect();
        ProjectInfo pi = new ProjectInfo();
        BLEHandler.setCurProjectInfo(pi);
        Receive("134C051DB375040069E1F505F1");
        Assert.Equal(100000105, pi.projectID);
    }
}

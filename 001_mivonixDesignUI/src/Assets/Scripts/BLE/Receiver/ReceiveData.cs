namespace BLE.Receiver {
	// 蓝牙回复的指令码：BLEHandler 收到回复后把它传给接收回调
	public class ReceiveData {
		public enum ReceiveType {
			ServosInfo = 20011,      // 查询舵机清单的回复
			AllServoInfo = 20021,    // 查询舵机内容的回复
			SetServoParaAck = 20031, // 设定舵机参数的回复
		}
	}
}

using System;
using System.Reflection;
using System.Threading.Tasks;
using Android.Bluetooth;
using Plugin.BluetoothLE;
using Plugin.BluetoothLE.Internals;
using Sensor.Services;

namespace BrilaNor.XNative.Droid
{
	public class FastWriteWithoutResponseAndroid : IFastWriteWithoutResponse
	{
		//
		// Until the standard Bluetooth LE library supports writing without response
		// this is a way to quickly write without waiting for confirmation
		// of the write. This is used if you want to send several writes in a row without
		// waiting for confirmation
		//

		private static FieldInfo characteristicField;
		private static FieldInfo contextField;

		/// <summary>
		/// Finds the plugin's private "native" and "context" fields by reflection and caches them
		/// in statics. The early return is keyed on characteristicField, so the lookup repeats on
		/// every call until "native" is found.
		/// </summary>
		private static void SetupFields()
		{
			if (characteristicField != null)
			{
				return;
			}

			var fields = typeof(GattCharacteristic).GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var field in fields)
            {
                if (field.Name == "native")
				{
					characteristicField = field;
				}
				else if (field.Name == "context")
				{
					contextField = field;
				}
            }
		}

		public Task WriteWithoutResponse(IGattCharacteristic characteristic, byte[] data)
		{
			SetupFields();

			var androidCharacteristic = characteristicField.GetValue(characteristic) as BluetoothGattCharacteristic;
			var deviceContext = contextField.GetValue(characteristic) as DeviceContext;

			// If either value is missing, the write is skipped without an error.
			if (androidCharacteristic == null || deviceContext == null)
			{
				return Task.CompletedTask;
			}

			// NoResponse sends a write command that the peripheral does not acknowledge, so writes
			// can follow back to back. The type stays set on the native characteristic afterwards.
			androidCharacteristic.WriteType = GattWriteType.NoResponse;

			if (!androidCharacteristic.SetValue(data))
			{
				return Task.CompletedTask;
			}

			// A refused write throws, whereas a SetValue failure returns silently. The returned
			// task completes once the write is handed to the stack, not when it is delivered.
			if (!deviceContext.Gatt.WriteCharacteristic(androidCharacteristic))
			{
				throw new Exception("Could not do fast write");
			}

			return Task.CompletedTask;
		}
	}
}

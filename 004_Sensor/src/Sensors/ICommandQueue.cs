namespace Sensor.Sensors
{
    public interface ICommandQueue
    {
        /// <summary>
        /// Called for each command as it comes up for writing. Commands are written one at a time,
        /// in queue order.
        /// </summary>
        void OnWriteNextCommand(SensorCommand sensorCommand);
        /// <summary>
        /// when executing a request SensorCommand this function is called on timeout.
        /// </summary>
        void OnCommandTimeout(SensorCommand sensorCommand);
        /// <summary>
        /// Signals that no commands are left to write.
        /// </summary>
        void OnQueueEmpty();
    }
}

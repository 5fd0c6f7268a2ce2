/*
 * Rebuilds one streamed FFT transfer that arrives in chunks over several calls, using only the
 * running byte total to decide what each chunk holds. When the total reaches exactly 20, the chunk
 * gives the velocity, ge and temperature scalars. At 40, it gives the velocity spectrum header,
 * and velocity amplitudes follow up to fftDataEnd. At envelopeFFTHeader, the envelope header
 * arrives and fftDataEnd is moved forward, with envelope amplitudes following up to it. At that
 * end, both spectra, the scalars and the overload flag go to the completion callback. Reset must
 * run before the next transfer, because the byte total alone keys the state machine.
 */
using System;
using System.Collections.Generic;

namespace Sensor.Sensors.QuickCollect.Parsers;

using Sensor.Sensors.QuickCollectShared;

internal class QuickCollect3In1DataParser
{
    /// <summary>
    /// Sum of the lengths of every chunk passed in since construction or Reset; chunks must arrive
    /// in order, one per call, for the branch tests to line up.
    /// </summary>
    private int                     totalFFTBytesRecieved;
    private int                     numberOfDataBlocks; 
    /// <summary>
    /// Byte total at which the current spectrum's amplitudes end; it is set first from the velocity
    /// header and then reassigned from the envelope header.
    /// </summary>
    private int                     fftDataEnd; 
    /// <summary>
    /// Byte total at which the envelope header chunk is expected, 20 bytes past the end of the
    /// velocity amplitudes.
    /// </summary>
    private int                     envelopeFFTHeader; 
    private float                   velocityScaleFactor; 
    private float                   envelopeScaleFactor; 
    private float                   ge; 
    private float                   velocity; 
    private float                   temperature; 
    private bool                    overload;
    private QuickCollectFFTSpectrum velocityFFTSpectrum; 
    private QuickCollectFFTSpectrum envelopeFFTSpectrum; 
    private readonly Action<QuickCollectFFTData> onCompletedAction;
    private readonly Action<int>           onProgressAction;
    private          List<SensorDataValuePair>       VelocityDataList { get; set; }
    private          List<SensorDataValuePair>       GeDataList { get; set; }
    /// <summary>
    /// Becomes true only when the envelope amplitudes end exactly at fftDataEnd; only Reset clears
    /// it.
    /// </summary>
    public           bool                            Finished { get; private set; }


    /// <summary>
    /// Either callback may be null, since both are invoked with ?. below.
    /// </summary>
    public QuickCollect3In1DataParser(
            Action<QuickCollectFFTData> onCompletedAction,
            Action<int> onProgressAction
    )
    {
        this.onCompletedAction = onCompletedAction;
        this.onProgressAction = onProgressAction;
        VelocityDataList = [];
        GeDataList = [];
    }

    /// <summary>
    /// The stored flag is copied into the completed data, so it has to be set before the last
    /// envelope chunk arrives.
    /// </summary>
    public void SetDataStatusOverload(
            bool dataStatusOverload
    )
    {
        overload = dataStatusOverload;
    }

    public void ParseSpectrumDataFromBytes(
            byte[] fftBytes
    )
    {
        totalFFTBytesRecieved += fftBytes.Length;

        if (totalFFTBytesRecieved == 20)
        {
            // FFT传输的第一个数据块包含速度，Ge和温度数据
            // 字节数组拆分为4个字节的单个数字并解析为单个浮点型
            var first20FftValues = new byte[4];
            // Offsets 0, 4 and 8 hold the three scalars; BitConverter reads them in the machine's
            // byte order.
            Array.Copy(fftBytes, 0, first20FftValues, 0, 4);
            velocity = BitConverter.ToSingle(first20FftValues, 0);
            Array.Copy(fftBytes, 4, first20FftValues, 0, 4);
            ge = BitConverter.ToSingle(first20FftValues, 0);
            Array.Copy(fftBytes, 8, first20FftValues, 0, 4);
            temperature = BitConverter.ToSingle(first20FftValues, 0);
        }
        else if (totalFFTBytesRecieved == 40)
        {
            // 第二个数据块包含速度FFT频谱的头, 包含：
            // byte1：Envelope=1
            // byte2: 分辨率 FMAX 40=10; 80=20
            // byte3：4位：AAP中分辨率；2位：保留供将来使用
            // byte4：4位：数据块计数(0-5)；2位：数据类型(0=速度,1=加速度,2=包络);2位,TLP选项(2位)
            // 4bytes：速度比例系数(EU/count)
            // 2bytes：去除DC偏移的成对计数值

            var header1 = fftBytes[0];
            var header2 = fftBytes[1];

            // Only a first header byte of 0 sets the velocity bounds; other values leave
            // fftDataEnd and envelopeFFTHeader unchanged.
            if (header1 == 0)
            {
                if (header2 == 2)
                {
                    // Block count times 20 bytes gives the amplitude length: 40 blocks put
                    // fftDataEnd at 40 + 800 = 840 and envelopeFFTHeader at 860, while 80 blocks
                    // give 1640 and 1660.
                    numberOfDataBlocks = 40;
                }
                else
                {
                    numberOfDataBlocks = 80;
                }

                var floatHeader = new byte[4];
                Array.Copy(fftBytes, 8, floatHeader, 0, 4);
                velocityScaleFactor = BitConverter.ToSingle(floatHeader, 0);
                var skipDC = new byte[2];
                Array.Copy(fftBytes, 12, skipDC, 0, 2);
                // The signed 16-bit pair at bytes 12 and 13, scaled, becomes the point at x = 0,
                // so the amplitude points that follow start at index 1.
                var dcOffsetSkippedFirst = BitConverter.ToInt16(skipDC, 0);
                VelocityDataList.Add(new SensorDataValuePair(0, dcOffsetSkippedFirst * velocityScaleFactor));
                fftDataEnd = totalFFTBytesRecieved + ( numberOfDataBlocks * 20 );
                envelopeFFTHeader = fftDataEnd + 20;
            }
        }
        // 如果数据已经开始处理
        else if (totalFFTBytesRecieved > 40 && totalFFTBytesRecieved <= fftDataEnd
                 && totalFFTBytesRecieved < envelopeFFTHeader)
        {
            // Each pair is read as unsigned 16-bit, and its x is the list count before adding
            // times 2.5, so a 20-byte chunk adds ten points, the first at x = 2.5.
            for (var i = 0; i < fftBytes.Length; i += 2)
            {
                var paired2Bytes = new byte[2];
                Array.Copy(fftBytes, i, paired2Bytes, 0, 2);
                var amplitude = BitConverter.ToUInt16(paired2Bytes, 0);
                VelocityDataList.Add(
                        new SensorDataValuePair(
                                VelocityDataList.Count * 2.5f,
                                amplitude * velocityScaleFactor
                        )
                );
            }
        }
        else if (totalFFTBytesRecieved == envelopeFFTHeader)
        {
            // The velocity spectrum is closed here, before the envelope header is read, with 2.5
            // as resolution and RMS as its label.
            velocityFFTSpectrum = new QuickCollectFFTSpectrum(
                    VelocityDataList,
                    2.5,
                    GetMaxValuePairFromSpectrum(VelocityDataList),
                    "RMS",
                    velocityScaleFactor
            );

            var header1 = fftBytes[0];
            var header2 = fftBytes[1];

            if (header1 == 1)
            {
                if (header2 == 2)
                {
                    numberOfDataBlocks = 40;
                }
                else
                {
                    numberOfDataBlocks = 80;
                }

                var floatHeader = new byte[4];
                Array.Copy(fftBytes, 8, floatHeader, 0, 4);
                envelopeScaleFactor = BitConverter.ToSingle(floatHeader, 0);
                var skipDC = new byte[2];
                Array.Copy(fftBytes, 12, skipDC, 0, 2);
                var dcOffsetSkippedFirst = BitConverter.ToInt16(skipDC, 0);
                GeDataList.Add(new SensorDataValuePair(0, dcOffsetSkippedFirst * envelopeScaleFactor));
                // Moving fftDataEnd past the envelope header lets the last branch accept envelope
                // amplitudes, for example 860 + 800 = 1660 with 40 blocks.
                fftDataEnd = totalFFTBytesRecieved + ( numberOfDataBlocks * 20 );
            }
        }
        else if (totalFFTBytesRecieved <= fftDataEnd)
        {
            // Only byte totals past envelopeFFTHeader reach this loop, because the velocity branch
            // requires totals below it; the pairs decode as in the velocity loop.
            for (var i = 0; i < fftBytes.Length; i += 2)
            {
                var paired2Bytes = new byte[2];
                Array.Copy(fftBytes, i, paired2Bytes, 0, 2);
                var amplitude = BitConverter.ToUInt16(paired2Bytes, 0);
                GeDataList.Add(
                        new SensorDataValuePair(
                                GeDataList.Count * 2.5f,
                                amplitude * envelopeScaleFactor
                        )
                );
            }

            // Completion needs the total to hit fftDataEnd exactly; a total that skips past it
            // never completes.
            if (totalFFTBytesRecieved == fftDataEnd)
            {
                envelopeFFTSpectrum = new QuickCollectFFTSpectrum(
                        GeDataList,
                        2.5,
                        GetMaxValuePairFromSpectrum(GeDataList),
                        "PK",
                        envelopeScaleFactor
                );
                var fftData = new QuickCollectFFTData(
                        ge,
                        velocity,
                        temperature,
                        velocityFFTSpectrum,
                        envelopeFFTSpectrum,
                        overload
                );
                onCompletedAction?.Invoke(fftData);
                Finished = true;
            }
        }
        // Progress is taken against 2460 bytes and reported only when its integer part is
        // divisible by 4: 100 bytes gives 4.06 and reports 4, while 80 bytes gives 3.25 and
        // reports nothing.
        var percentage = totalFFTBytesRecieved / 2460.0 * 100;
        if ((int)percentage % 4 == 0)
        {
            onProgressAction?.Invoke((int)percentage);
        }
    }

    /// <summary>
    /// The scale factors and the data bounds are not cleared here.
    /// </summary>
    public void Reset()
    {
        Finished = false;
        // Zeroing the total makes the next 20-byte chunk read as the scalar block again.
        totalFFTBytesRecieved = 0;
        numberOfDataBlocks = 0;
        VelocityDataList = [];
        GeDataList = [];
    }

    /// <summary>
    /// A strict greater-than keeps the first of equal peaks; an empty list, or one with no positive
    /// value, gives (0, 0).
    /// </summary>
    private MaxValuePair GetMaxValuePairFromSpectrum(List<SensorDataValuePair> list)
    {
        double maxY = 0;
        double maxX = 0;
        foreach (var point in list)
        {
            if (point.YAxisValue <= maxY)
            {
                continue;
            }

            maxY = point.YAxisValue;
            maxX = point.XAxisValue;
        }

        var maxValuePair = new MaxValuePair(maxX, maxY);
        return maxValuePair;
    }
}

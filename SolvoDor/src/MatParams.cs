using OpenCvSharp;

namespace SolvoDor
{
    /// <summary>
    /// Z-stack 처리 (ImageProcess.ProcessingZStack) 의 한 층을 행 단위로 병렬 처리하기 위한 인자.
    /// m1: 이 층의 edge 응답 (|아래층 - 위층|), m2: 지금까지의 최대 응답, m3: 최대 응답이 나온 층 번호 (z index map).
    /// 모두 CV_32FC1, 크기 같음.
    /// </summary>
    public class MatParams
    {
        public Mat m1;
        public Mat m2;
        public Mat m3;
        public int z;
        public int w;

        /// <summary>
        /// Parallel.For 의 한 행: 응답이 지금까지보다 크면 최대값과 층 번호를 갱신한다.
        /// </summary>
        public void Process(int row)
        {
            // Only a strictly larger response replaces the maximum, so on ties the earlier layer
            // number in m3 is kept.
            for (int x = 0; x < w; x++)
            {
                float v = m1.At<float>(row, x);
                if (v > m2.At<float>(row, x))
                {
                    m2.Set(row, x, v);
                    m3.Set(row, x, (float)z);
                }
            }
        }
    }
}

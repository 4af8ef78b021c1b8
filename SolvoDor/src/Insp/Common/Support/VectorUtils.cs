using MathNet.Numerics.LinearAlgebra;
using OpenCvSharp;
using System;
using System.Runtime.CompilerServices;

namespace SolvoDor.Insp.Common.Support
{
    /// <summary>
    /// 중점 보정 결과
    /// </summary>
    public class PointCorrectionResult
    {
        /// <summary>
        /// 포인트 인덱스
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 원래 포인트
        /// </summary>
        public Point2d OriginalPoint { get; set; }

        /// <summary>
        /// 보정된 포인트 (예상 위치)
        /// </summary>
        public Point2d ExpectedPoint { get; set; }

        /// <summary>
        /// 중점과의 거리 오차
        /// </summary>
        public double MidpointError { get; set; }

        /// <summary>
        /// 보정 비율 (0~1)
        /// </summary>
        public double ErrorRatio { get; set; }

        /// <summary>
        /// 보정이 필요한 점인지 여부
        /// </summary>
        public bool IsOutlier { get; set; }

        /// <summary>
        /// 보정 완료 여부
        /// </summary>
        public bool IsCorrected { get; set; }
    }
}

/*
 * Gives fields of ImageProcess further names. Each ref property returns the field's own storage,
 * so reading, assigning or passing by ref through any alias acts on that field, and many aliases
 * share one field. The int properties only read verify. Two methods forward to other members with
 * fixed arguments. The plain fields at the end are separate state, filled by helpers such as
 * devwork, Setmask, CheckIsland, IsCoreBright and CheckOutArea.
 */
using OpenCvSharp;
using System.Collections.Generic;
using Microsoft.ML;
using SolvoDor.Data;
using SolvoDor.Intf;
using Point = OpenCvSharp.Point;

namespace SolvoDor.Insp;

// The other ImageProcess parts read the fields declared in ImageProcess.cs and call its helpers
// under other names; each name below stands for the declared member (same state, no copy).
public partial class ImageProcess
{
    // --- 검사정보 체크: the code the program hands in through VERIFY (read only here)
    private int nl => verify;
    /// <summary>
    /// Each of these returns verify as it stands when read; none can be assigned.
    /// </summary>
    private int _DEVICE_CODE => verify;
    private int HASHCODE => verify;
    private int read_reg_hmcode => verify;

    // --- Methods (DrawIndex, DrawMarkInfo, CheckDefectArea)
    private ref Mat markZoom => ref baseImage;
    /// <summary>
    /// temp and temp2 both refer to grayImage, as do _color_img and _sourceImage, so assigning a
    /// new Mat through any of them replaces grayImage for all.
    /// </summary>
    private ref Mat temp => ref grayImage;
    private ref Mat temp2 => ref grayImage;
    private ref Mat temp3 => ref colorImage;
    private ref Mat temp9 => ref afImage;
    private ref List<MultiResult> resultMap => ref multiList;
    private ref int _searchType => ref contrast;
    private ref bool _showMark => ref overlay;
    /// <summary>
    /// _support_listPoint, ito_IMGs, spot_abnormal_all_list and lstBadInfo_companion are all
    /// positionList.
    /// </summary>
    private ref List<PositionItem> _support_listPoint => ref positionList;
    /// <summary>
    /// _support_ready, i_to_flag, result_spot_abnormal and _isLastBadCompanion all refer to
    /// isIfData, so setting any one of these flags sets all four.
    /// </summary>
    private ref bool _support_ready => ref isIfData;
    private ref List<VectTest> _vectTmp => ref kMatrixList;
    private ref double _res_ratio => ref imageRatio;
    private ref Scalar scScratch => ref legendaryColor;
    private ref Scalar scFail => ref redColor;
    private ref Scalar scPass2 => ref yellowColor;
    private ref Scalar scPass3 => ref limeColor;
    private ref Scalar scFail4 => ref orangeColor;
    private ref Scalar scPass4 => ref cyanColor;
    private ref Scalar scPass5 => ref magentaColor;

    // --- _inspection_type (FiberInspection), Multi2Val (MTInspection), InspectionFiber_Vertical_IDP3000
    private ref List<MultiResult> _inspResultItems => ref multiList;
    /// <summary>
    /// resultMap, _inspResultItems and result_list are one list, multiList; clearing it under one
    /// name clears it for the others.
    /// </summary>
    private ref List<MultiResult> result_list => ref multiList;
    private ref List<PositionItem> ito_IMGs => ref positionList;
    private ref List<PositionItem> spot_abnormal_all_list => ref positionList;
    private ref List<PositionItem> lstBadInfo_companion => ref positionList;
    private ref bool i_to_flag => ref isIfData;
    private ref bool result_spot_abnormal => ref isIfData;
    private ref bool _isLastBadCompanion => ref isIfData;
    /// <summary>
    /// _vectTmp, _inspWorkList, spot_all_list and lstBadInfo all refer to kMatrixList.
    /// </summary>
    private ref List<VectTest> _inspWorkList => ref kMatrixList;
    private ref List<VectTest> spot_all_list => ref kMatrixList;
    private ref List<VectTest> lstBadInfo => ref kMatrixList;
    private ref Mat thresh_img_gray => ref multiImage;   // MT 합성 영상 (RIBBONLIST 좌표계)
    /// <summary>
    /// stImageBase and thresh_img_gray are the composite that Save_img copies each shot into.
    /// </summary>
    private ref Mat stImageBase => ref multiImage;
    private ref List<CenterItem> _centerList => ref ribbonList;
    /// <summary>
    /// kernel1..8 and lsd_gaus_k1..8 name the same eight edge kernels, paired by number: kernel1
    /// and lsd_gaus_k1 both give edgeKernelTop.
    /// </summary>
    private ref Mat kernel1 => ref edgeKernelTop;
    private ref Mat kernel2 => ref edgeKernelBottom;
    private ref Mat kernel3 => ref edgeKernelLeft;
    private ref Mat kernel4 => ref edgeKernelRight;
    private ref Mat kernel5 => ref edgeKernelTopLeft;
    private ref Mat kernel6 => ref edgeKernelBottomRight;
    private ref Mat kernel7 => ref edgeKernelTopRight;
    private ref Mat kernel8 => ref edgeKernelBottomLeft;
    private ref Mat lsd_gaus_k1 => ref edgeKernelTop;
    private ref Mat lsd_gaus_k2 => ref edgeKernelBottom;
    private ref Mat lsd_gaus_k3 => ref edgeKernelLeft;
    private ref Mat lsd_gaus_k4 => ref edgeKernelRight;
    private ref Mat lsd_gaus_k5 => ref edgeKernelTopLeft;
    private ref Mat lsd_gaus_k6 => ref edgeKernelBottomRight;
    private ref Mat lsd_gaus_k7 => ref edgeKernelTopRight;
    private ref Mat lsd_gaus_k8 => ref edgeKernelBottomLeft;

    // --- RingAndGuideSearch (ring and guide hole search): all on the gray image
    private ref Mat _color_img => ref grayImage;
    /// <summary>
    /// _gray_img gives invBinaryImage, not grayImage.
    /// </summary>
    private ref Mat _gray_img => ref invBinaryImage;
    private ref Mat _gaus_img => ref gaussImage;
    private ref Mat _template_img => ref tempImage;
    private ref Mat _match_img => ref bpMaskImage;
    private ref List<CenterItem> _dummy_found_dlist => ref centerList;
    private ref CenterItem _product_item => ref centerPoint;
    private ref MLContext _mlcontext_predict => ref mlContext;
    private ref ITransformer _predict_ai => ref mtsModel;
    /// <summary>
    /// These also land on edge kernels: the first is edgeKernelLeft (kernel3), and
    /// _edge_Mat_CannyFilter is edgeKernelBottom (kernel2).
    /// </summary>
    private ref Mat _edge_Mat_ContourRemoveKernel => ref edgeKernelLeft;
    private ref Mat _edge_Mat_ContourRemoveKernel2 => ref edgeKernelRight;
    private ref Mat _edge_Mat_ContourRemoveKernel3 => ref edgeKernelTop;
    private ref Mat _edge_Mat_CannyFilter => ref edgeKernelBottom;

    // --- InterferenceFringe (UpdateInterferenceFringe)
    private ref Mat _sourceImage => ref grayImage;
    private ref Mat _fringeProfileImage => ref histImage;
    private ref List<PeakItem> _baselinePeaks => ref fringePeakList;

    // --- 도우미: the implementation stands under another name
    private void makeTemplate(ushort _focus) => makeTemplate(_focus, calBackground);
    public void SetMicronsPerPixel() => CorrectDiameter(0);

    // --- Fields that stand only in the other parts (no twin in the declarations)
    private Mat island_I2;
    private Mat island2_I2 = new Mat();
    private Mat island3_I2 = new Mat();
    private Mat mask3_I2;
    private Mat copyI2;
    /// <summary>
    /// Setmask clears this list and adds at most one CenterItem.
    /// </summary>
    private List<CenterItem> island_CirclesList = new List<CenterItem>();
    /// <summary>
    /// CheckIsland writes these through FindBrightCore's out parameters.
    /// </summary>
    private int island_width;
    private int island_brightness;
    private bool bl_crv_65;
    private bool iv_mono2;
    private Mat thresh_img_gray_c;
    private Mat threshold_img;
    private Mat final_img_gray;
    /// <summary>
    /// CheckOutArea fills fibrW, fibrM2 and bln_thresh_s: the bright blob's diameter, mean level
    /// and soft-spot flag.
    /// </summary>
    private int fibrW;
    private int fibrM2;
    private bool is_multi;
    private bool bln_thresh_s;
    private Mat _areaImage;
    /// <summary>
    /// IsCoreBright fills these three; they read 0 or false when no blob holds the centre.
    /// </summary>
    private int _coreSpotSize;
    private int _coreSpotBright;
    private bool _coreSpotBlur;
    private bool _useCoreSpot;
    private float _dummy_radius;
    private double _radius_diff_sum;
}

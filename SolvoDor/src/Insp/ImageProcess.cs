using OpenCvSharp;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torch = TorchSharp.torch;
using TorchSharp;
using Microsoft.ML;
using System.IO;
using SolvoDor.Intf;
using Scalar = OpenCvSharp.Scalar;

namespace SolvoDor.Insp;

public partial class ImageProcess
{
    // 공통 image
    private Mat colorImage; //--- 불러들인 컬러 영상
    private Mat baseImage; // --- 복사된 컬러 영상
    private Mat grayImage; // --- 템플릿 매칭용 영상
    private Mat afImage; // --- A/F 처리용 영상 
    private Mat gaussImage; // --- 가우시안 필터 영상
    private Mat tempImage; // --- 가우시안 처리용 임시 영상
    private Mat bpMaskImage; // --- BP 용 마스크 영상
    private Mat invBinaryImage; // --- 이진화 반전 영상 
    private Mat afMask; // --- A/F용 마스크

    // 간섭계용 영상
    private Mat intfRoiImage; // --- 간섭계 ROI용 영상
    /// <summary>
    /// Owned here: releaseObject disposes every entry and empties the list, so its Mats must not
    /// also be disposed or reused by other owners.
    /// </summary>
    private System.Collections.Generic.List<OpenCvSharp.Mat> preList = new System.Collections.Generic.List<OpenCvSharp.Mat>(); // --- Pre processing 된 영상 리스트 방식
    private Mat[] intfBaseImages; // --- 원본 image를 재배열 한 image
    private Mat wrappedImage; // --- wrapped image
    private Mat unwrappedImage; // --- unwrapped image
    private Mat diffMapImage;
    private Mat histImage; // --- span histogram
    private Mat intfTempImage; // --- A/F 처리용 영상 
    private Mat intfAvrImage; // --- 평균 처리용 영상 
    private Mat intfReliImage; // --- Pre/Removed image 
    private Mat multiImage; // --- 가공된 BMP files for multi
    private Mat[] multiImages; // --- 멀티 처리용 image 
    private Mat intfBackImage; // --- CLAD 처리용 image 
    private Mat mtInspImage; // --- multi inspection image 

    // 방향성 edge kernel
    private Mat edgeKernelTop;
    private Mat edgeKernelBottom;
    private Mat edgeKernelLeft;
    private Mat edgeKernelRight;
    private Mat edgeKernelTopLeft;
    private Mat edgeKernelBottomRight;
    private Mat edgeKernelTopRight;
    private Mat edgeKernelBottomLeft;
    private Mat diagKernelBottomRight;
    private Mat diagKernelBottomLeft;
    private Mat diagKernelTopLeft;
    private Mat diagKernelTopRight;

    // 기타
    private System.Collections.Generic.List<CenterItem> centerList; // --- center 좌표 리스트 방식
    private CenterItem centerPoint = new CenterItem(); // --- center 좌표 구조체 방식
    private CenterItem claddingRoi = new CenterItem();
    private int fileCharCount; // --- 파일 char 개수
    private int charLength; // --- char 길이
    private int charMaxLength; // --- char 최대 길이
    private int charMinLength; // --- char 최소 길이
    private int cam1Default; // --- CAM1 default
    private int cam2Default; // --- CAM2 default
    private int cam1HighMode; // --- CAM1 can be changed in HIGH_MODE
    private int cam2HighMode; // --- CAM2 can be changed in HIGH_MODE
    private System.Collections.Generic.List<CenterItem> alignList; // --- align 좌표 리스트
    private OpenCvSharp.Point alignPoint; // --- align 좌표
    private OpenCvSharp.Point alignSimulPoint; // --- align simul
    private OpenCvSharp.Point winAlignPoint; // --- WinForm 에서 intf 용 align 좌표
    private OpenCvSharp.Point winIntfAlignPoint; // --- WinForm 에서 intf 용 align 좌표
    private System.Collections.Generic.List<CenterItem> ribbonList; // --- ribbon 좌표 리스트 방식
    private System.Collections.Generic.List<CenterItem> guideList; // --- guideline 좌표 리스트 방식
    private double imageRatio; // --- image ratio
    private float odData; // --- OD 관련 데이터
    private System.Collections.Generic.List<MultiResult> multiList; // --- Multi 검사정보 리스트 방식
    private Scalar legendaryColor; // --- LEGENDARY COLOR
    private Scalar redColor; // --- RED COLPR
    private Scalar yellowColor; // --- YELLOW COLOR
    private Scalar limeColor; // --- LIME GREEN
    private Scalar orangeColor; // --- ORANGE COLOR
    private Scalar cyanColor; // --- CYAN COLOR
    private Scalar magentaColor; // --- MAGENTA
    private const int DefaultRange = 100;
    private const int HalfRange = 50;
    private int intfBaseSize = 400;
    private int intfOffsetDiv = 200;
    private int intfMt16MidWidth = 1840;
    private OpenCvSharp.Point intfCenterPoint; // --- intf center
    private OpenCvSharp.Point intfCorrPoint; // --- intf corr
    private System.Collections.Generic.List<PeakItem> fringePeakList; // 프린지 보정을 위한 peak 값 리스트

    // 통합캘리브레이션
    private System.Collections.Generic.List<IntfCalibrationItem> mtCalList; // --- 통합캘리브레이션 결과

    /// <summary>
    /// 간섭계 sx cos, sin 값
    /// </summary>
    public (double ssx, double ssy) refSxSy = (0.0, 0.0);
    public (double ssx, double ssy) sxCosSin = (0.0, 0.0);
    public (double ssx, double ssy) syCosSin = (0.0, 0.0);

    // 기타
    private bool overlay; // --- matching INTF 경우 tt, lc 겹치기
    private int contrast; // --- matching INTF 경우 contrast 비교 
    private double variance; // --- 컨트라스트 비교를 위한 분산 값 
    private Scalar ttIntensity; // --- TT INTENSITY
    private Scalar lcIntensity; // --- LC INTENSITY
    private int afSize; // --- array filtering size
    private int histSize; // --- histogram 크기
    private int histEdgeLeft; // --- left mix edge
    private double histSlopeLeft; // --- left edge를 중심으로한 기울기
    private int histEdgeRight; // --- right mix edge
    private int histEdgeTop; // --- top mix edge
    private int histEdgeBottom; // --- bottom mix edge
    private double histSlopeRight; // --- right edge를 중심으로한 기울기
    private int histLeftValue; // --- left mix area min value
    private int histRightValue; // --- left mix area max value
    private int histLrDiff; // --- left mix area min/max value diff
    private int histCladding; // --- cladding avr 90% value
    /// <summary>
    /// calCladding and calBackground start at 90 and 230, the same levels CreateCircleTemplate
    /// falls back to when either is 0 or below.
    /// </summary>
    private int calCladding = 90; // --- cal cladding 90% value
    private int calBackground = 230; // --- cal background 90% value
    private int brightSize; // --- bright mix area size
    private int brightLeft; // --- bright mix area left min value
    private int brightRight; // --- bright mix area right max value
    private int brightDiff; // --- bright mix area min/max value diff
    private bool odFlag; // --- OD 값
    private int odValue; // --- OD 값 
    private bool monitorOd; // --- monitoring시 OD 값 참조?
    private Data.ProductCalModel productCal; // --- Offset PCal 관리 객체
    private System.Collections.Generic.List<PositionItem> positionList; // --- 고객별 position 좌표 관리 리스트
    private bool isIfData; // --- IF data를 검사하는 경우는 true
    private System.Collections.Generic.List<VectTest> kMatrixList; // --- K matrix parameters
    public ObservableCollection<InspectItem> rviewList; // --- 검사개수 표시를 위한 리스트
    public ObservableCollection<InspectItem> mviewList; // --- 검사개수 표시를 위한 리스트
    private ITransformer mtsModel; // --- mts calc용 torch 방식
    private MLContext mlContext; // --- mts calc용 torch 방식
    private Mat histoMat; // --- 히스토그램을 저장한 Mat
    private Mat cropCladImage; // --- histo 검사를 위해 crop된 image
    private Mat histLine1; // --- histo 검사시 cladding 경계선 1
    private Mat histLine2; // --- histo 검사시 cladding 경계선 2
    private bool showHist; // --- 화면에 histo chart를 그린다.
    private int verify = -1; // --- 검사정보 체크 (프로그램이 VERIFY 로 넘겨주기 전에는 어떤 코드와도 다름)
    private readonly object syncLock = new object();
    private Mat sineImage; // --- 싸인파 image
    private Mat angleImage; // --- angle image for multi
    private bool angleCreated; // --- angle image created
    private int subPhase; // --- run sub-phase thread to avoid overlap

    /// <summary>
    /// 간섭계 ratio를 결정함
    /// </summary>
    public int INTF_MT16_MID_WID // --- INTF MT16은 간섭계 영상의 mid width를 1840으로 ... mid width와 f7-68간 상수값
    {
        get { return intfMt16MidWidth; }
    }
    public int INTF_OS_DIV // --- offset 검사시 x, y 나눔값
    {
        get { return intfOffsetDiv; }
    }
    /// <summary>
    /// These getters return the live Mat, not a copy. It is disposed or replaced by the next
    /// releaseObject, AllocateMembers or template build, so callers must not hold it across those.
    /// </summary>
    public Mat MRGB    // --- 영상 검사 RGB 복사본
    {
        get { return colorImage; }
    }
    public Mat MBASE   // --- 영상 검사 기본 image
    {
        get { return baseImage; }
    }
    public Mat MGRAY   // --- template 용 image
    {
        get { return grayImage; }
    }
    public Mat MGAUS   // --- gaussian filtering image
    {
        get { return gaussImage; }
    }
    /// <summary>
    /// tempImage is disposed and replaced each time a template is built with a diameter of at least
    /// one pixel.
    /// </summary>
    public Mat MTEMP   // --- temp image
    {
        get { return tempImage; }
    }
    public Mat[] MBASEIF   // --- 영상 검사 기본 image
    {
        get { return intfBaseImages; }
    }
    /// <summary>
    /// Whatever is assigned becomes owned here. The previous Mat is dropped without Dispose, and
    /// the new one is disposed by releaseObject.
    /// </summary>
    public Mat MWRAPPED
    {
        get => wrappedImage;
        set => wrappedImage = value;
    }
    public Mat MUNWRAP
    {
        get => unwrappedImage;
        set => unwrappedImage = value;
    }
    public Mat MDIFFMAP
    {
        get => diffMapImage;
        set => diffMapImage = value;
    }
    /// <summary>
    /// Must never be set to null, because releaseObject reads preList.Count unchecked. Every Mat in
    /// the assigned list is disposed there too.
    /// </summary>
    public List<Mat> PRELIST
    {
        get => preList;
        set => preList = value;
    }
    public Mat MHIST
    {
        get { return histImage; }
    }
    public Mat MIFTEMP
    {
        get { return intfTempImage; }
    }
    public Mat MIFAVR
    {
        get { return intfAvrImage; }
    }
    public Mat MIFRELI
    {
        get { return intfReliImage; }
    }
    public Mat MMULTI
    {
        get { return multiImage; }
    }
    public Mat[] MZIMAGE
    {
        get { return multiImages; }
    }
    /// <summary>
    /// Same ownership as MWRAPPED: the assigned Mat is disposed by releaseObject.
    /// </summary>
    public Mat MIFBACK
    {
        get => intfBackImage;
        set => intfBackImage = value;
    }
    public Mat MMTINSP
    {
        get { return mtInspImage; }
    }
    public List<MultiResult> MULTILIST // --- Multi 검사정보 리스트 방식
    {
        get { return multiList; }
    }
    public List<CenterItem> CENTERLIST // --- center 좌표 리스트 방식
    {
        get { return centerList; }
    }
    public List<CenterItem> ALIGNLIST // --- align 좌표 리스트
    {
        get { return alignList; }
    }
    public List<CenterItem> RIBBONLIST // --- ribbon 좌표 리스트 방식
    {
        get { return ribbonList; }
    }
    public List<CenterItem> GUIDELIST // --- guideline 좌표 리스트 방식
    {
        get { return guideList; }
    }
    public CenterItem CENTERPOINT // --- center 좌표 구조체 방식
    {
        get { return centerPoint; }
    }
    public OpenCvSharp.Point ALIGNPOINT // --- align 좌표
    {
        get { return alignPoint; }
    }
    public OpenCvSharp.Point CALCPOINT // --- align 좌표
    {
        get { return alignSimulPoint; }
    }
    public OpenCvSharp.Point INTFCENTERPOINT // --- WINFORM 에서 IF simul 시 ALIGN POINT로 이용
    {
        get { return intfCenterPoint; }
    }
    public OpenCvSharp.Point INTFCORRPOINT
    {
        get { return intfCorrPoint; }
        set => intfCorrPoint = value;
    }
    public List<PeakItem> FRINGEFILTERLIST
    {
        get { return fringePeakList; }
    }

    /// <summary>
    /// 통합캘리브레이션 결과 리스트
    /// </summary>
    public List<IntfCalibrationItem> MTCALLIST
    {
        get { return mtCalList; }
    }

    public bool OVERLAY // --- matching INTF 경우 tt, lc 겹치기
    {
        get { return overlay; }
        set { overlay = value; }
    }
    public int CONTRAST // --- matching INTF 경우 contrast 비교
    {
        get { return contrast; }
        set { contrast = value; }
    }
    public double VARIANCE // --- 컨트라스트 비교를 위한 분산 값
    {
        get { return variance; }
    }

    public Scalar TT_INTENSITY // --- TT INTENSITY
    {
        get { return ttIntensity; }
    }
    public Scalar LC_INTENSITY // --- LC INTENSITY
    {
        get { return lcIntensity; }
    }
    public int AF_SIZE  // --- array filtering size
    {
        get { return afSize; }
        set { afSize = value; }
    }
    public int HIS_SIZE  // --- histogram 크기
    {
        get { return histSize; }
    }
    public int HIS_EDGEL  // --- min cladding edge in left mix area
    {
        get { return histEdgeLeft; }
    }
    public double HIS_SLOPEL // --- 기울기
    {
        get { return histSlopeLeft; }
    }
    public int HIS_EDGER  // --- max cladding edge in right mix area
    {
        get { return histEdgeRight; }
    }
    public int HIS_EDGET  // --- min cladding edge in top mix area
    {
        get { return histEdgeTop; }
    }
    public int HIS_EDGEB  // --- max cladding edge in bottom mix area
    {
        get { return histEdgeBottom; }
    }
    public double HIS_SLOPER // --- 기울기
    {
        get { return histSlopeRight; }
    }
    public int HIS_LVAL   // --- left mix area min value
    {
        get { return histLeftValue; }
    }
    public int HIS_RVAL  // --- left mix area max value
    {
        get { return histRightValue; }
    }
    public int HIS_LRDIFF   // --- left mix area min/max value diff
    {
        get { return histLrDiff; }
    }
    public int HIS_CLADDING   // --- cladding avr 90% value
    {
        get { return histCladding; }
    }
    /// <summary>
    /// A value of 0 or below makes templates use 90. Values outside 0..255 are saturated when drawn
    /// into the 8-bit template.
    /// </summary>
    public int CAL_CLADDING    // --- cal cladding 90% value
    {
        get { return calCladding; }
        set { calCladding = value; }
    }
    /// <summary>
    /// Used by the jig and interferometer templates; 0 or below falls back to 230.
    /// </summary>
    public int CAL_BACKGROUND    // --- cal background 90% value
    {
        get { return calBackground; }
        set { calBackground = value; }
    }
    public int HIS_BRISIZE    // --- bright mix area size
    {
        get { return brightSize; }
    }
    public int HIS_BRIL    // --- bright mix area left min value
    {
        get { return brightLeft; }
    }
    public int HIS_BRIR    // --- bright mix area right max value
    {
        get { return brightRight; }
    }
    public int HIS_BRIV  // --- bright mix area min/max value diff
    {
        get { return brightDiff; }
    }
    public Data.ProductCalModel PCAL
    {
        get => productCal;
    }
    public List<PositionItem> POSLIST
    {
        get => positionList;
        set => positionList = value;
    }
    public Mat HISTO
    {
        get => histoMat;
    }
    public Mat CROPCLAD
    {
        get => cropCladImage;
    }
    public Mat HILINE1
    {
        get => histLine1;
    }
    public Mat HILINE2
    {
        get => histLine2;
    }
    public bool SHOW_HIST
    {
        get => showHist;
        set => showHist = value;
    }
    public int VERIFY
    {
        get => verify;
        set => verify = value;
    }
    public int SUB_PHASE
    {
        get => subPhase;
        set => subPhase = value;
    }

    /// <summary>
    /// Order matters: AllocateMembers calls releaseObject, which disposes the kernels, so
    /// CreateKernels must come after it. The constructor always builds the two-tap set (false).
    /// </summary>
    public ImageProcess() // --- 객체 생성자
    {
        // LEGENDARY 계열
        legendaryColor = new Scalar(0, 128, 255);
        // Colours are in OpenCV's BGR channel order, so (0, 128, 255) above is blue 0, green 128,
        // red 255. legendaryColor and orangeColor hold the same value.
        redColor = Scalar.Red;
        yellowColor = Scalar.Yellow;
        limeColor = new Scalar(0, 255, 0);
        orangeColor = new Scalar(0, 128, 255);
        cyanColor = new Scalar(255, 0, 255);
        magentaColor = new Scalar(255, 0, 255);
        AllocateMembers();
        CreateKernels(false);
    }

    /// <summary>
    /// mtsModel and mlContext stay null until this runs. libtorch accepts the inter-op thread count
    /// only once and before any inter-op work starts, so a second call in one process can throw
    /// there.
    /// </summary>
    public void initTorchSharp()
    {
        Torch.InitializeDeviceType(TorchSharp.DeviceType.CPU);
        Torch.set_num_threads(4);
        Torch.set_num_interop_threads(4);
        // The one-shot setting picks which model file loads. GetFullPath resolves a relative path
        // against the current working directory, not the executable's folder.
        var path3 = Path.GetFullPath(InspecCommon._inspection_sw_one_shot ? Data.US.US_MVIT_TN_10N_FULL_PATH : Data.US.US_MVIT_TN_10_FULL_PATH);
        mlContext = new MLContext();
        // A missing or unreadable file throws here after mlContext is already set, leaving
        // mtsModel null.
        mtsModel = mlContext.Model.Load(path3, out _);
    }

    /// <summary>
    /// Calls releaseObject first so repeated allocation does not leak the previous native Mats. The
    /// kernels are disposed by that call and not rebuilt here, so CreateKernels must follow.
    /// </summary>
    private void AllocateMembers()   // --- 멤버 변수 할당
    {
        releaseObject();   // --- 사용하던 Mat 개체의 메모리 해제
        colorImage = new Mat();
        baseImage = new Mat();
        grayImage = new Mat();
        afImage = new Mat();
        gaussImage = new Mat();
        tempImage = new Mat();
        bpMaskImage = new Mat();
        invBinaryImage = new Mat();
        afMask = new Mat();
        intfTempImage = new Mat();
        intfAvrImage = new Mat();
        intfReliImage = new Mat();
        intfBackImage = new Mat();
        mtInspImage = new Mat();
        cropCladImage = new Mat();
        // Slots start null and are filled elsewhere; the ?. in releaseObject allows for unfilled
        // slots. Its loop runs to _interf_image_count, so that count must not grow between this
        // allocation and the release.
        intfBaseImages = new Mat[InspecCommon._interf_image_count];
        // Same rule for _interf_bimage_count, which bounds the release loop over multiImages.
        multiImages = new Mat[InspecCommon._interf_bimage_count];
        centerList = new List<CenterItem>();
        alignList = new List<CenterItem>();
        ribbonList = new List<CenterItem>();
        guideList = new List<CenterItem>();
        multiList = new List<MultiResult>();
        positionList = new List<PositionItem>();
        kMatrixList = new List<VectTest>();
        rviewList = new ObservableCollection<InspectItem>();
        mviewList = new ObservableCollection<InspectItem>();
        productCal = new Data.ProductCalModel();
        fringePeakList = new List<PeakItem>();
        mtCalList = new List<IntfCalibrationItem>();
    }

    /// <summary>
    /// b selects the set: true gives 3x3 Prewitt-style kernels (a row, column or corner triangle of
    /// +1 against -1), false gives two taps on opposite neighbours of the centre. Every kernel sums
    /// to 0, so a flat area gives 0. Each opposite pair is the negation of the other: Bottom =
    /// -Top, Right = -Left, BottomRight = -TopLeft, BottomLeft = -TopRight.
    /// </summary>
    private void CreateKernels(bool b)
    {
        if (b)
        {
            // CV_32F is required because At<float> reads elements as 32-bit floats. Under a
            // correlation such as Cv2.Filter2D, Top gives the row above minus the row below.
            edgeKernelTop = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
            edgeKernelTop.At<float>(0, 0) = 1.0f;
            edgeKernelTop.At<float>(0, 1) = 1.0f;
            edgeKernelTop.At<float>(0, 2) = 1.0f;
            edgeKernelTop.At<float>(1, 0) = 0.0f;
            edgeKernelTop.At<float>(1, 1) = 0.0f;
            edgeKernelTop.At<float>(1, 2) = 0.0f;
            edgeKernelTop.At<float>(2, 0) = -1.0f;
            edgeKernelTop.At<float>(2, 1) = -1.0f;
            edgeKernelTop.At<float>(2, 2) = -1.0f;
            edgeKernelBottom = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
            edgeKernelBottom.At<float>(0, 0) = -1.0f;
            edgeKernelBottom.At<float>(0, 1) = -1.0f;
            edgeKernelBottom.At<float>(0, 2) = -1.0f;
            edgeKernelBottom.At<float>(1, 0) = 0.0f;
            edgeKernelBottom.At<float>(1, 1) = 0.0f;
            edgeKernelBottom.At<float>(1, 2) = 0.0f;
            edgeKernelBottom.At<float>(2, 0) = 1.0f;
            edgeKernelBottom.At<float>(2, 1) = 1.0f;
            edgeKernelBottom.At<float>(2, 2) = 1.0f;
            edgeKernelLeft = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
            edgeKernelLeft.At<float>(0, 0) = 1.0f;
            edgeKernelLeft.At<float>(0, 1) = 0.0f;
            edgeKernelLeft.At<float>(0, 2) = -1.0f;
            edgeKernelLeft.At<float>(1, 0) = 1.0f;
            edgeKernelLeft.At<float>(1, 1) = 0.0f;
            edgeKernelLeft.At<float>(1, 2) = -1.0f;
            edgeKernelLeft.At<float>(2, 0) = 1.0f;
            edgeKernelLeft.At<float>(2, 1) = 0.0f;
            edgeKernelLeft.At<float>(2, 2) = -1.0f;
            edgeKernelRight = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
            edgeKernelRight.At<float>(0, 0) = -1.0f;
            edgeKernelRight.At<float>(0, 1) = 0.0f;
            edgeKernelRight.At<float>(0, 2) = 1.0f;
            edgeKernelRight.At<float>(1, 0) = -1.0f;
            edgeKernelRight.At<float>(1, 1) = 0.0f;
            edgeKernelRight.At<float>(1, 2) = 1.0f;
            edgeKernelRight.At<float>(2, 0) = -1.0f;
            edgeKernelRight.At<float>(2, 1) = 0.0f;
            edgeKernelRight.At<float>(2, 2) = 1.0f;
            edgeKernelTopLeft = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
            edgeKernelTopLeft.At<float>(0, 0) = 1.0f;
            edgeKernelTopLeft.At<float>(0, 1) = 1.0f;
            edgeKernelTopLeft.At<float>(0, 2) = 0.0f;
            edgeKernelTopLeft.At<float>(1, 0) = 1.0f;
            edgeKernelTopLeft.At<float>(1, 1) = 0.0f;
            edgeKernelTopLeft.At<float>(1, 2) = -1.0f;
            edgeKernelTopLeft.At<float>(2, 0) = 0.0f;
            edgeKernelTopLeft.At<float>(2, 1) = -1.0f;
            edgeKernelTopLeft.At<float>(2, 2) = -1.0f;
            edgeKernelBottomRight = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
            edgeKernelBottomRight.At<float>(0, 0) = -1.0f;
            edgeKernelBottomRight.At<float>(0, 1) = -1.0f;
            edgeKernelBottomRight.At<float>(0, 2) = 0.0f;
            edgeKernelBottomRight.At<float>(1, 0) = -1.0f;
            edgeKernelBottomRight.At<float>(1, 1) = 0.0f;
            edgeKernelBottomRight.At<float>(1, 2) = 1.0f;
            edgeKernelBottomRight.At<float>(2, 0) = 0.0f;
            edgeKernelBottomRight.At<float>(2, 1) = 1.0f;
            edgeKernelBottomRight.At<float>(2, 2) = 1.0f;
            edgeKernelTopRight = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
            edgeKernelTopRight.At<float>(0, 0) = 0.0f;
            edgeKernelTopRight.At<float>(0, 1) = 1.0f;
            edgeKernelTopRight.At<float>(0, 2) = 1.0f;
            edgeKernelTopRight.At<float>(1, 0) = -1.0f;
            edgeKernelTopRight.At<float>(1, 1) = 0.0f;
            edgeKernelTopRight.At<float>(1, 2) = 1.0f;
            edgeKernelTopRight.At<float>(2, 0) = -1.0f;
            edgeKernelTopRight.At<float>(2, 1) = -1.0f;
            edgeKernelTopRight.At<float>(2, 2) = 0.0f;
            edgeKernelBottomLeft = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
            edgeKernelBottomLeft.At<float>(0, 0) = 0.0f;
            edgeKernelBottomLeft.At<float>(0, 1) = -1.0f;
            edgeKernelBottomLeft.At<float>(0, 2) = -1.0f;
            edgeKernelBottomLeft.At<float>(1, 0) = 1.0f;
            edgeKernelBottomLeft.At<float>(1, 1) = 0.0f;
            edgeKernelBottomLeft.At<float>(1, 2) = -1.0f;
            edgeKernelBottomLeft.At<float>(2, 0) = 1.0f;
            edgeKernelBottomLeft.At<float>(2, 1) = 1.0f;
            edgeKernelBottomLeft.At<float>(2, 2) = 0.0f;
        }
        else
        {
            // Two-tap set: only the two neighbours facing each other across the centre are
            // non-zero, e.g. Top is pixel above minus pixel below.
            edgeKernelTop = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
            edgeKernelTop.At<float>(0, 0) = 0.0f;
            edgeKernelTop.At<float>(0, 1) = 1.0f;
            edgeKernelTop.At<float>(0, 2) = 0.0f;
            edgeKernelTop.At<float>(1, 0) = 0.0f;
            edgeKernelTop.At<float>(1, 1) = 0.0f;
            edgeKernelTop.At<float>(1, 2) = 0.0f;
            edgeKernelTop.At<float>(2, 0) = 0.0f;
            edgeKernelTop.At<float>(2, 1) = -1.0f;
            edgeKernelTop.At<float>(2, 2) = 0.0f;
            edgeKernelBottom = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
            edgeKernelBottom.At<float>(0, 0) = 0.0f;
            edgeKernelBottom.At<float>(0, 1) = -1.0f;
            edgeKernelBottom.At<float>(0, 2) = 0.0f;
            edgeKernelBottom.At<float>(1, 0) = 0.0f;
            edgeKernelBottom.At<float>(1, 1) = 0.0f;
            edgeKernelBottom.At<float>(1, 2) = 0.0f;
            edgeKernelBottom.At<float>(2, 0) = 0.0f;
            edgeKernelBottom.At<float>(2, 1) = 1.0f;
            edgeKernelBottom.At<float>(2, 2) = 0.0f;
            edgeKernelLeft = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
            edgeKernelLeft.At<float>(0, 0) = 0.0f;
            edgeKernelLeft.At<float>(0, 1) = 0.0f;
            edgeKernelLeft.At<float>(0, 2) = 0.0f;
            edgeKernelLeft.At<float>(1, 0) = 1.0f;
            edgeKernelLeft.At<float>(1, 1) = 0.0f;
            edgeKernelLeft.At<float>(1, 2) = -1.0f;
            edgeKernelLeft.At<float>(2, 0) = 0.0f;
            edgeKernelLeft.At<float>(2, 1) = 0.0f;
            edgeKernelLeft.At<float>(2, 2) = 0.0f;
            edgeKernelRight = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
            edgeKernelRight.At<float>(0, 0) = 0.0f;
            edgeKernelRight.At<float>(0, 1) = 0.0f;
            edgeKernelRight.At<float>(0, 2) = 0.0f;
            edgeKernelRight.At<float>(1, 0) = -1.0f;
            edgeKernelRight.At<float>(1, 1) = 0.0f;
            edgeKernelRight.At<float>(1, 2) = 1.0f;
            edgeKernelRight.At<float>(2, 0) = 0.0f;
            edgeKernelRight.At<float>(2, 1) = 0.0f;
            edgeKernelRight.At<float>(2, 2) = 0.0f;
            edgeKernelTopLeft = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
            edgeKernelTopLeft.At<float>(0, 0) = 1.0f;
            edgeKernelTopLeft.At<float>(0, 1) = 0.0f;
            edgeKernelTopLeft.At<float>(0, 2) = 0.0f;
            edgeKernelTopLeft.At<float>(1, 0) = 0.0f;
            edgeKernelTopLeft.At<float>(1, 1) = 0.0f;
            edgeKernelTopLeft.At<float>(1, 2) = 0.0f;
            edgeKernelTopLeft.At<float>(2, 0) = 0.0f;
            edgeKernelTopLeft.At<float>(2, 1) = 0.0f;
            edgeKernelTopLeft.At<float>(2, 2) = -1.0f;
            edgeKernelBottomRight = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
            edgeKernelBottomRight.At<float>(0, 0) = -1.0f;
            edgeKernelBottomRight.At<float>(0, 1) = 0.0f;
            edgeKernelBottomRight.At<float>(0, 2) = 0.0f;
            edgeKernelBottomRight.At<float>(1, 0) = 0.0f;
            edgeKernelBottomRight.At<float>(1, 1) = 0.0f;
            edgeKernelBottomRight.At<float>(1, 2) = 0.0f;
            edgeKernelBottomRight.At<float>(2, 0) = 0.0f;
            edgeKernelBottomRight.At<float>(2, 1) = 0.0f;
            edgeKernelBottomRight.At<float>(2, 2) = 1.0f;
            edgeKernelTopRight = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
            edgeKernelTopRight.At<float>(0, 0) = 0.0f;
            edgeKernelTopRight.At<float>(0, 1) = 0.0f;
            edgeKernelTopRight.At<float>(0, 2) = 1.0f;
            edgeKernelTopRight.At<float>(1, 0) = 0.0f;
            edgeKernelTopRight.At<float>(1, 1) = 0.0f;
            edgeKernelTopRight.At<float>(1, 2) = 0.0f;
            edgeKernelTopRight.At<float>(2, 0) = -1.0f;
            edgeKernelTopRight.At<float>(2, 1) = 0.0f;
            edgeKernelTopRight.At<float>(2, 2) = 0.0f;
            edgeKernelBottomLeft = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
            edgeKernelBottomLeft.At<float>(0, 0) = 0.0f;
            edgeKernelBottomLeft.At<float>(0, 1) = 0.0f;
            edgeKernelBottomLeft.At<float>(0, 2) = -1.0f;
            edgeKernelBottomLeft.At<float>(1, 0) = 0.0f;
            edgeKernelBottomLeft.At<float>(1, 1) = 0.0f;
            edgeKernelBottomLeft.At<float>(1, 2) = 0.0f;
            edgeKernelBottomLeft.At<float>(2, 0) = 1.0f;
            edgeKernelBottomLeft.At<float>(2, 1) = 0.0f;
            edgeKernelBottomLeft.At<float>(2, 2) = 0.0f;
        }
        // The diag kernels are the same for either b and equal the two-tap diagonal edge kernels.
        // With b true they differ from the edgeKernel diagonals.
        diagKernelBottomRight = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
        diagKernelBottomRight.At<float>(0, 0) = -1.0f;
        diagKernelBottomRight.At<float>(0, 1) = 0.0f;
        diagKernelBottomRight.At<float>(0, 2) = 0.0f;
        diagKernelBottomRight.At<float>(1, 0) = 0.0f;
        diagKernelBottomRight.At<float>(1, 1) = 0.0f;
        diagKernelBottomRight.At<float>(1, 2) = 0.0f;
        diagKernelBottomRight.At<float>(2, 0) = 0.0f;
        diagKernelBottomRight.At<float>(2, 1) = 0.0f;
        diagKernelBottomRight.At<float>(2, 2) = 1.0f;
        diagKernelBottomLeft = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
        diagKernelBottomLeft.At<float>(0, 0) = 0.0f;
        diagKernelBottomLeft.At<float>(0, 1) = 0.0f;
        diagKernelBottomLeft.At<float>(0, 2) = -1.0f;
        diagKernelBottomLeft.At<float>(1, 0) = 0.0f;
        diagKernelBottomLeft.At<float>(1, 1) = 0.0f;
        diagKernelBottomLeft.At<float>(1, 2) = 0.0f;
        diagKernelBottomLeft.At<float>(2, 0) = 1.0f;
        diagKernelBottomLeft.At<float>(2, 1) = 0.0f;
        diagKernelBottomLeft.At<float>(2, 2) = 0.0f;
        diagKernelTopLeft = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
        diagKernelTopLeft.At<float>(0, 0) = 1.0f;
        diagKernelTopLeft.At<float>(0, 1) = 0.0f;
        diagKernelTopLeft.At<float>(0, 2) = 0.0f;
        diagKernelTopLeft.At<float>(1, 0) = 0.0f;
        diagKernelTopLeft.At<float>(1, 1) = 0.0f;
        diagKernelTopLeft.At<float>(1, 2) = 0.0f;
        diagKernelTopLeft.At<float>(2, 0) = 0.0f;
        diagKernelTopLeft.At<float>(2, 1) = 0.0f;
        diagKernelTopLeft.At<float>(2, 2) = -1.0f;
        diagKernelTopRight = new Mat(3, 3, MatType.CV_32F, new Scalar(0d));
        diagKernelTopRight.At<float>(0, 0) = 0.0f;
        diagKernelTopRight.At<float>(0, 1) = 0.0f;
        diagKernelTopRight.At<float>(0, 2) = 1.0f;
        diagKernelTopRight.At<float>(1, 0) = 0.0f;
        diagKernelTopRight.At<float>(1, 1) = 0.0f;
        diagKernelTopRight.At<float>(1, 2) = 0.0f;
        diagKernelTopRight.At<float>(2, 0) = -1.0f;
        diagKernelTopRight.At<float>(2, 1) = 0.0f;
        diagKernelTopRight.At<float>(2, 2) = 0.0f;
    }

    /// <summary>
    /// Disposes but does not null the fields, so each getter returns a disposed Mat until
    /// AllocateMembers, a template build or a setter replaces it. The kernels are disposed as well
    /// and need CreateKernels before reuse.
    /// </summary>
    public void releaseObject()  // --- 사용하던 Mat 개체의 메모리 해제
    {
        colorImage?.Dispose();
        baseImage?.Dispose();
        grayImage?.Dispose();
        afImage?.Dispose();
        gaussImage?.Dispose();
        tempImage?.Dispose();
        bpMaskImage?.Dispose();
        invBinaryImage?.Dispose();
        afMask?.Dispose();
        if (intfBaseImages != null)
        {
            for (var ii = 0; ii < InspecCommon._interf_image_count; ii++)
            {
                intfBaseImages[ii]?.Dispose();
            }
        }
        wrappedImage?.Dispose();
        unwrappedImage?.Dispose();
        diffMapImage?.Dispose();
        histImage?.Dispose();
        // The list object is kept, but it is emptied after disposal so it holds no disposed Mats
        // afterwards.
        for (var ii = 0; ii < preList.Count; ii++)
        {
            preList[ii]?.Dispose();
        }
        preList.Clear();
        intfTempImage?.Dispose();
        intfAvrImage?.Dispose();
        intfReliImage?.Dispose();
        multiImage?.Dispose();
        if (multiImages != null)
        {
            for (var ii = 0; ii < InspecCommon._interf_bimage_count; ii++)
            {
                multiImages[ii]?.Dispose();
            }
        }
        intfBackImage?.Dispose();
        mtInspImage?.Dispose();
        edgeKernelTop?.Dispose();
        edgeKernelBottom?.Dispose();
        edgeKernelLeft?.Dispose();
        edgeKernelRight?.Dispose();
        edgeKernelTopLeft?.Dispose();
        edgeKernelBottomRight?.Dispose();
        edgeKernelTopRight?.Dispose();
        edgeKernelBottomLeft?.Dispose();
        diagKernelBottomRight?.Dispose();
        diagKernelBottomLeft?.Dispose();
        diagKernelTopLeft?.Dispose();
        diagKernelTopRight?.Dispose();
    }

    /// <summary>
    /// Empties the lists but keeps the instances, so lists already handed out through CENTERLIST
    /// and the other getters become empty rather than stale. The lists are not null-checked, so
    /// AllocateMembers must have run; the constructor does this.
    /// </summary>
    public void releaseList()
    {
        centerList.Clear();
        alignList.Clear();
        ribbonList.Clear();
        guideList.Clear();
        // Each MultiResult's own lists are emptied before the outer list drops it.
        for (var ii = 0; ii < multiList.Count; ii++)
        {
            multiList[ii].ClearList();
        }
        multiList.Clear();
        positionList.Clear();
        kMatrixList.Clear();
        // Clear raises a single Reset notification on each ObservableCollection, not one removal
        // per item.
        rviewList.Clear();
        mviewList.Clear();
        fringePeakList.Clear();
        mtCalList.Clear();
    }

    /// <summary>
    /// Uses the measured _background; 0 or below falls back to 230.
    /// </summary>
    public void makeTemplate(ushort _focus, int _background) // --- 객체 멤버를 이용해 Template을 제작한다.
    {
        CreateTemplate(_focus, _background);
    }

    /// <summary>
    /// Jig variant: the background level is CAL_BACKGROUND instead of a measured value.
    /// </summary>
    public void makeTemplate()
    {
        CreateJigTemplate();
    }

    /// <summary>
    /// Writes intfTempImage, not tempImage, so the ordinary template is left unchanged.
    /// </summary>
    public void makeIfTemplate() // --- [간섭계] 객체 멤버를 이용해 Template을 제작한다.
    {
        CreateIntfTemplate();
    }

    public bool findCircle() // --- 객체 멤버를 이용해 Circle을 찾는다.
    {
        return ProcessMarkingFromBottomGuide();
    }

    public OpenCvSharp.Point findAfCircle(int _circleMode, int _circleMask = 0, bool _unlimit = false) // --- 객체 멤버를 이용해 Circle을 찾는다.
    {
        return GetCenterPt(_circleMode, _circleMask, _unlimit);
    }

    public OpenCvSharp.Point findAfCircle3d(int _ac_mode = 0) // --- 객체 멤버를 이용해 Circle을 찾는다.
    {
        return findCenterPoint(_ac_mode);
    }

    /// <summary>
    /// Reads grayImage, so an image must already be loaded into it.
    /// </summary>
    public List<CenterItem> findCircleML(int _tags)
    {
        return _centering_buffer_search(grayImage, _tags, false);
    }

    public InspectionState StartInspection(Data.ProfileItem _profile, bool _showPF)
    {
        return _inspection_type(_profile, _showPF);
    }

    public InspectionState StartMTInspection(Data.ProfileItem _profile, int _port_order)
    {
        return Multi2Val(_profile, _port_order);
    }

    public Mat DisplayInspection(Data.ProfileItem _profile)
    {
        return Matcolorize(_profile);
    }

    public Mat DisplayMTInspection(Data.ProfileItem _profile)
    {
        return DrawIndex(_profile);
    }

    public InspectionState StartInterferometer(List<Mat> patternList)
    {
        return UnwrapPhaseMap(patternList);
    }

    public InspectionState StartMTInterferometer(List<Mat> mergeList)
    {
        return AverageMapTemplate(mergeList);
    }

    public InspectionState PreInterferometer()
    {
        return PhaseMap();
    }

    /// <summary>
    /// Scales the reference diameters to pixels by the active camera's reference cladding pixel
    /// value over 125. For example, _ref_cladding_diameter 125 with ratio 250 gives 250 px, and
    /// _ref_core_diameter 9 gives 18 px. The results go into shared InspecCommon values, so every
    /// template build also changes _corr_* and _img_ratio for other readers.
    /// </summary>
    private void CorrectDiameter(int b)
    {
        var ratio = 0.0;
        // cam1 wins when both are active. With neither active, ratio stays 0 and both corrected
        // diameters become 0.
        if (InspecCommon.cam1._active)
        {
            ratio = InspecCommon._ref_cladding_pixel1;
        }
        else if (InspecCommon.cam2._active)
        {
            // cam2 uses cam1's reference pixels when _jig_mode is 0.
            ratio = InspecCommon._jig_mode == 0 ? InspecCommon._ref_cladding_pixel1 : InspecCommon._ref_cladding_pixel2;
        }
        InspecCommon._corr_cladding_diameter = InspecCommon._ref_cladding_diameter * ratio / 125.0;
        InspecCommon._corr_core_diameter = InspecCommon._ref_core_diameter * ratio / 125.0;
        // b is a pixel offset added after scaling to both diameters; CreateCircleTemplate passes
        // 0.
        if (b != 0)
        {
            InspecCommon._corr_cladding_diameter += b;
            InspecCommon._corr_core_diameter += b;
        }
        // Computed after the offset, so b feeds into it: 250 + 4 = 254 px over 125 gives 2.032.
        // This is double division, so a _ref_cladding_diameter of 0 yields NaN or infinity rather
        // than an exception.
        InspecCommon._img_ratio = InspecCommon._corr_cladding_diameter / InspecCommon._ref_cladding_diameter;
    }
}

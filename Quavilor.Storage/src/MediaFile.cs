/*
 * Classifies files by extension using a fixed table that pairs each upper-case, dotless extension
 * with a broad category and a full MIME string. MediaFileInfo holds one table row.
 * MediaFile.MediaFileInfoMap builds that table, and GetMimeType searches it for the first row
 * whose extension equals the upper-cased input, falling back to Application when nothing matches.
 * Each Is* predicate calls GetMimeType once and compares the returned category, so they all share
 * the same first-match and fallback rules. The table is rebuilt on every read, so calls share no
 * state and need no particular order. FileManager.GetExtensionWithoutDot yields the dotless form
 * that these lookups expect.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.Storage
{
    /// <summary>
    /// One row of the extension table: the extension in upper case without a dot, its broad
    /// category, and the full MIME string.
    /// </summary>
    public class MediaFileInfo
    {
        /// <summary>
        /// Must be upper case and carry no dot to be found, because GetMimeType compares it with
        /// ordinal string equality against the upper-cased input. A row stored as "mp3" or ".MP3"
        /// would never match anything.
        /// </summary>
        public string Extension { get; set; }
        /// <summary>
        /// This is the value that GetMimeType hands back and that every Is* predicate tests. The
        /// full MIME string plays no part in that classification, so a row's category alone decides
        /// whether a file counts as audio, video, image and so on.
        /// </summary>
        public MimeTypePrefix MimeType { get; set; }
        /// <summary>
        /// The complete type string for the extension, e.g. "audio/mpeg" for MP3. Several rows
        /// share one string, such as MP3 and MPGA, or JPG and JPEG with "image/jpeg".
        /// </summary>
        public string FullMimeType { get; set; }

        /// <summary>
        /// Stores the three arguments as given, with no trimming, case folding or null checks.
        /// Keeping the extension in upper case is left to whoever writes a table row.
        /// </summary>
        public MediaFileInfo(string extension, MimeTypePrefix mimeType, string fullMimeType)
        {
            // Kept as written, so the lookup key is exactly this text. A lower-case value would be
            // stored but never matched.
            Extension = extension;
            // Stored separately from the full string, so the two can disagree. Changing only this
            // value moves an extension between the Is* groups without touching its MIME string.
            MimeType = mimeType;
            // Kept exactly as written, including letter case. The two XLSB rows, and likewise the
            // two XLTM rows, differ only in the case of "macroEnabled" here.
            FullMimeType = fullMimeType;
        }
    }

    /// <summary>
    /// OMA MIME Media Type(http://www.openmobilealliance.org/release/MMP/V1_2-20080327-C/OMA-TS-MMP-V1_2-20080327-C.pdf)
    /// </summary>
    public class MediaFile
    {
        /// <summary>
        /// Each read builds a new list. Every GetMimeType call allocates and scans the whole table,
        /// and changes to the returned items do not persist.
        /// </summary>
        public static IReadOnlyList<MediaFileInfo> MediaFileInfoMap
        {
            // Because the list is rebuilt on each read, two reads give separate row objects, and
            // comparing rows from different reads by reference finds them unequal. A new row that
            // must win over an existing row with the same extension has to be placed before it,
            // since later duplicates are never reached.
            get
            {
                // Order matters because lookups take the first matching row. Repeated extensions
                // resolve to the earlier entry. BMP gives "image/x-ms-bmp", SCC gives the
                // storyalbum type, MPG gives "video/mpeg", M4A gives "audio/mp4" and AAC gives
                // "audio/aac". The later rows for these are never chosen by GetMimeType.
                // Categories do not always follow the MIME prefix: OGA is Audio with
                // "application/ogg", SVG is Image, and M3U and PLS are Audio.
                return new List<MediaFileInfo>
                {
                    // Email
                    new MediaFileInfo("EML", MimeTypePrefix.Message, "message/rfc822"),

                    // Audio
                    new MediaFileInfo("MP3", MimeTypePrefix.Audio, "audio/mpeg"),
                    new MediaFileInfo("M4A", MimeTypePrefix.Audio, "audio/mp4"),
                    new MediaFileInfo("WAV", MimeTypePrefix.Audio, "audio/x-wav"),
                    new MediaFileInfo("AMR", MimeTypePrefix.Audio, "audio/amr"),
                    new MediaFileInfo("AWB", MimeTypePrefix.Audio, "audio/amr-wb"),
                    new MediaFileInfo("WMA", MimeTypePrefix.Audio, "audio/x-ms-wma"),
                    new MediaFileInfo("OGG", MimeTypePrefix.Audio, "audio/ogg"),
                    new MediaFileInfo("OGA", MimeTypePrefix.Audio, "application/ogg"),
                    new MediaFileInfo("AAC", MimeTypePrefix.Audio, "audio/aac"),
                    new MediaFileInfo("3GA", MimeTypePrefix.Audio, "audio/3gpp"),
                    new MediaFileInfo("FLAC", MimeTypePrefix.Audio, "audio/flac"),
                    new MediaFileInfo("MP4_A", MimeTypePrefix.Audio, "audio/mp4"),
                    new MediaFileInfo("MP4A", MimeTypePrefix.Audio, "audio/mp4"),
                    new MediaFileInfo("MPGA", MimeTypePrefix.Audio, "audio/mpeg"),	
                    new MediaFileInfo("3GP_A", MimeTypePrefix.Audio, "audio/3gpp"),
                    new MediaFileInfo("3G2_A", MimeTypePrefix.Audio, "audio/3gpp2"),
                    new MediaFileInfo("ASF_A", MimeTypePrefix.Audio, "audio/x-ms-asf"),
                    new MediaFileInfo("3GPP_A", MimeTypePrefix.Audio, "audio/3gpp"),

                    new MediaFileInfo("MID", MimeTypePrefix.Audio, "audio/midi"),
                    new MediaFileInfo("MID_A", MimeTypePrefix.Audio, "audio/mid"),

                    new MediaFileInfo("MIDI", MimeTypePrefix.Audio, "audio/midi"),	
                    new MediaFileInfo("RTX", MimeTypePrefix.Audio, "audio/midi"),	
                    new MediaFileInfo("OTA", MimeTypePrefix.Audio, "audio/midi"),	
                    new MediaFileInfo("XMF", MimeTypePrefix.Audio, "audio/midi"),	
                    new MediaFileInfo("MXMF", MimeTypePrefix.Audio, "audio/midi"),
                    new MediaFileInfo("RTTTL", MimeTypePrefix.Audio, "audio/midi"),	
                    new MediaFileInfo("SMF", MimeTypePrefix.Audio, "audio/sp-midi"),
                    new MediaFileInfo("SPMID", MimeTypePrefix.Audio, "audio/sp-midi"),
                    new MediaFileInfo("IMY", MimeTypePrefix.Audio, "audio/imelody"),
                    new MediaFileInfo("MKA", MimeTypePrefix.Audio, "audio/x-matroska"),
                    new MediaFileInfo("PYA", MimeTypePrefix.Audio, "audio/vnd.ms-playready.media.pya"),
                    new MediaFileInfo("QCP", MimeTypePrefix.Audio, "audio/qcelp"),
                    new MediaFileInfo("DSF", MimeTypePrefix.Audio, "audio/x-dsf"),
                    new MediaFileInfo("DFF", MimeTypePrefix.Audio, "audio/x-dff"),  
                    new MediaFileInfo("APE", MimeTypePrefix.Audio, "audio/x-ape"),

                    // Video
                    new MediaFileInfo("MPEG", MimeTypePrefix.Video, "video/mpeg"),
                    new MediaFileInfo("MPG", MimeTypePrefix.Video, "video/mpeg"),
                    new MediaFileInfo("MP4", MimeTypePrefix.Video, "video/mp4"),
                    new MediaFileInfo("M4V", MimeTypePrefix.Video, "video/mp4"),
                    new MediaFileInfo("3GP", MimeTypePrefix.Video, "video/3gpp"),
                    new MediaFileInfo("3GPP", MimeTypePrefix.Video, "video/3gpp"),
                    new MediaFileInfo("3G2", MimeTypePrefix.Video, "video/3gpp2"),
                    new MediaFileInfo("3GPP2", MimeTypePrefix.Video, "video/3gpp2"),
                    new MediaFileInfo("WMV", MimeTypePrefix.Video, "video/x-ms-wmv"),
                    new MediaFileInfo("ASF", MimeTypePrefix.Video, "video/x-ms-asf"),
                    new MediaFileInfo("AVI", MimeTypePrefix.Video, "video/avi"),
                    new MediaFileInfo("DIVX", MimeTypePrefix.Video, "video/divx"),
                    new MediaFileInfo("FLV", MimeTypePrefix.Video, "video/flv"),
                    new MediaFileInfo("MKV", MimeTypePrefix.Video, "video/x-matroska"),
                    new MediaFileInfo("SDP", MimeTypePrefix.Application, "application/sdp"),
                    new MediaFileInfo("TS", MimeTypePrefix.Video, "video/mp2ts"),
                    new MediaFileInfo("PYV", MimeTypePrefix.Video, "video/vnd.ms-playready.media.pyv"),
                    new MediaFileInfo("MOV", MimeTypePrefix.Video, "video/quicktime"),
                    new MediaFileInfo("SKM", MimeTypePrefix.Video, "video/skm"),
                    new MediaFileInfo("K3G", MimeTypePrefix.Video, "video/k3g"),
                    new MediaFileInfo("AK3G", MimeTypePrefix.Video, "video/ak3g"),
                    new MediaFileInfo("WEBM", MimeTypePrefix.Video, "video/webm"),
                    new MediaFileInfo("MTS", MimeTypePrefix.Video, "video/mp2ts"),
                    new MediaFileInfo("M2TS", MimeTypePrefix.Video, "video/mp2ts"),
                    new MediaFileInfo("M2T", MimeTypePrefix.Video, "video/mp2ts"),
                    new MediaFileInfo("TRP", MimeTypePrefix.Video, "video/mp2ts"),
                    new MediaFileInfo("TP", MimeTypePrefix.Video, "video/mp2ts"),

                    // Image
                    new MediaFileInfo("JPG", MimeTypePrefix.Image, "image/jpeg"),
                    new MediaFileInfo("JPEG", MimeTypePrefix.Image, "image/jpeg"),
                    new MediaFileInfo("MY5", MimeTypePrefix.Image, "image/vnd.tmo.my5"),
                    new MediaFileInfo("GIF", MimeTypePrefix.Image, "image/gif"),
                    new MediaFileInfo("PNG", MimeTypePrefix.Image, "image/png"),
                    new MediaFileInfo("BMP", MimeTypePrefix.Image, "image/x-ms-bmp"), //* window bitmap
                    new MediaFileInfo("BMP", MimeTypePrefix.Image, "image/bmp"),//* window bitmap
                    new MediaFileInfo("WBMP", MimeTypePrefix.Image, "image/vnd.wap.wbmp"),

                    new MediaFileInfo("WEBP", MimeTypePrefix.Image, "image/webp"),

                    new MediaFileInfo("GOLF", MimeTypePrefix.Image, "image/golf"),	

                    //  Playlist
                    new MediaFileInfo("M3U", MimeTypePrefix.Audio, "audio/x-mpegurl"),
                    new MediaFileInfo("PLS", MimeTypePrefix.Audio, "audio/x-scpls"),
                    new MediaFileInfo("WPL", MimeTypePrefix.Application, "application/vnd.ms-wpl"),

                    // ETC
                    new MediaFileInfo("PDF", MimeTypePrefix.Application, "application/pdf"),
                    new MediaFileInfo("RTF", MimeTypePrefix.Application, "application/rtf"),
                    new MediaFileInfo("DOC", MimeTypePrefix.Application, "application/msword"),
                    new MediaFileInfo("DOCX", MimeTypePrefix.Application, "application/vnd.openxmlformats-officedocument.wordprocessingml.document"),
                    new MediaFileInfo("DOCM", MimeTypePrefix.Application, "application/vnd.ms-word.document.macroEnabled.12"),
                    new MediaFileInfo("DOT", MimeTypePrefix.Application, "application/msword"),
                    new MediaFileInfo("DOTX", MimeTypePrefix.Application, "application/vnd.openxmlformats-officedocument.wordprocessingml.template"),
                    new MediaFileInfo("HWDT", MimeTypePrefix.Application, "application/hancomhwdt"),

                    new MediaFileInfo("CSV", MimeTypePrefix.Text, "text/comma-separated-values"), //* Excel
                    new MediaFileInfo("XLS", MimeTypePrefix.Application, "application/vnd.ms-excel"),
                    new MediaFileInfo("XLSX", MimeTypePrefix.Application, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"),
                    new MediaFileInfo("XLT", MimeTypePrefix.Application, "application/vnd.ms-excel"),
                    new MediaFileInfo("XLTX", MimeTypePrefix.Application, "application/vnd.openxmlformats-officedocument.spreadsheetml.template"),	
                    new MediaFileInfo("XLSM", MimeTypePrefix.Application, "application/vnd.ms-excel.sheet.macroEnabled.12"),

                    new MediaFileInfo("PPS", MimeTypePrefix.Application, "application/vnd.ms-powerpoint"),
                    new MediaFileInfo("PPT", MimeTypePrefix.Application, "application/vnd.ms-powerpoint"),
                    new MediaFileInfo("PPTX", MimeTypePrefix.Application, "application/vnd.openxmlformats-officedocument.presentationml.presentation"),	
                    new MediaFileInfo("PPTM", MimeTypePrefix.Application, "application/vnd.ms-powerpoint.presentation.macroEnabled.12"),
                    new MediaFileInfo("POT", MimeTypePrefix.Application, "application/vnd.ms-powerpoint"),
                    new MediaFileInfo("POTX", MimeTypePrefix.Application, "application/vnd.openxmlformats-officedocument.presentationml.template"),	
                    new MediaFileInfo("PPSX", MimeTypePrefix.Application, "application/vnd.openxmlformats-officedocument.presentationml.slideshow"),

                    new MediaFileInfo("ASC", MimeTypePrefix.Text, "text/plain"), //* Text
                    new MediaFileInfo("TXT", MimeTypePrefix.Text, "text/plain"),
                    new MediaFileInfo("HWP", MimeTypePrefix.Application, "application/x-hwp"),
                    new MediaFileInfo("HWPX", MimeTypePrefix.Application, "application/vnd.hancom.hwpx"),
                    new MediaFileInfo("HWT", MimeTypePrefix.Application, "application/haansofthwt"),
                    new MediaFileInfo("HTML", MimeTypePrefix.Text, "text/html"),
                    new MediaFileInfo("HTM", MimeTypePrefix.Text, "text/html"),
                    new MediaFileInfo("XHTML", MimeTypePrefix.Text, "text/html"),
                    new MediaFileInfo("XML", MimeTypePrefix.Application, "application/xhtml+xml"),	

                    new MediaFileInfo("EPUB", MimeTypePrefix.Application, "application/epub+zip"),
                    new MediaFileInfo("ACSM", MimeTypePrefix.Application, "application/vnd.adobe.adept+xml"),
                    new MediaFileInfo("SWF", MimeTypePrefix.Application, "application/x-shockwave-flash"),
                    new MediaFileInfo("SVG", MimeTypePrefix.Image, "image/svg+xml"),
                    new MediaFileInfo("DCF", MimeTypePrefix.Application, "application/vnd.oma.drm.content"),
                    new MediaFileInfo("ODF", MimeTypePrefix.Application, "application/vnd.oma.drm.content"),
                    new MediaFileInfo("SM4", MimeTypePrefix.Video, "video/vnd.sdrm-media.sm4"),
                    new MediaFileInfo("APK", MimeTypePrefix.Application, "application/vnd.android.package-archive"),
                    new MediaFileInfo("JAD", MimeTypePrefix.Text, "text/vnd.sun.j2me.app-descriptor"),
                    new MediaFileInfo("JAR", MimeTypePrefix.Application, "application/java-archive"),
                    new MediaFileInfo("VCS", MimeTypePrefix.Text, "text/x-vCalendar"),
                    new MediaFileInfo("ICS", MimeTypePrefix.Text, "text/calendar"),
                    new MediaFileInfo("VTS", MimeTypePrefix.Text, "text/x-vtodo"),
                    new MediaFileInfo("VCF", MimeTypePrefix.Text, "text/x-vcard"),
                    new MediaFileInfo("VNT", MimeTypePrefix.Text, "text/x-vnote"),
                    new MediaFileInfo("WGT", MimeTypePrefix.Application, "application/vnd.quavilor.widget"),
                    new MediaFileInfo("SNB", MimeTypePrefix.Application, "application/snb"),
                    new MediaFileInfo("SPD", MimeTypePrefix.Application, "application/spd"),
                    new MediaFileInfo("SDOC", MimeTypePrefix.Application, "application/sdoc"),
                    new MediaFileInfo("ZIP", MimeTypePrefix.Application, "application/zip"),
                    new MediaFileInfo("SASF", MimeTypePrefix.Application, "application/x-sasf"),
                    new MediaFileInfo("SOL", MimeTypePrefix.Application, "application/com.sec.kidspiano"),
                    new MediaFileInfo("SSF", MimeTypePrefix.Application, "application/ssf"),
                    new MediaFileInfo("SCC", MimeTypePrefix.Application, "application/vnd.quavilor.scc.storyalbum"),
                    new MediaFileInfo("SFF", MimeTypePrefix.Application, "application/vnd.quavilor.scc.storyalbum"),
                    new MediaFileInfo("SCC", MimeTypePrefix.Application, "application/vnd.quavilor.scc.pinall"),

                    new MediaFileInfo("P12", MimeTypePrefix.Application, "application/x-pkcs12"),
                    new MediaFileInfo("PFX", MimeTypePrefix.Application, "application/x-pkcs12"),
                    new MediaFileInfo("CRT", MimeTypePrefix.Application, "application/x-x509-ca-cert"),
                    new MediaFileInfo("DER", MimeTypePrefix.Application, "application/x-x509-ca-cert"),
                    new MediaFileInfo("PEM", MimeTypePrefix.Application, "application/x-pem-file"),
                    new MediaFileInfo("CER", MimeTypePrefix.Application, "application/pkix-cert"),

                    new MediaFileInfo("ENC", MimeTypePrefix.Application, "application/enc"),
                    new MediaFileInfo("LOC", MimeTypePrefix.Application, "application/loc"),
                    new MediaFileInfo("MEMO", MimeTypePrefix.Application, "application/memo"),

                    new MediaFileInfo("MPG", MimeTypePrefix.Video, "video/mp2p"),
                    new MediaFileInfo("M4A", MimeTypePrefix.Audio, "audio/m4a"),
                    new MediaFileInfo("AAC", MimeTypePrefix.Audio, "audio/mp4a-latm"),
                    new MediaFileInfo("PAGES", MimeTypePrefix.Application, "application/x-iwork-pages-sffpages"),
                    new MediaFileInfo("KEY", MimeTypePrefix.Application, "application/x-iwork-keynote-sffkey"),
                    new MediaFileInfo("NUMBERS", MimeTypePrefix.Application, "application/x-iwork-numbers-sffnumbers"),

                    new MediaFileInfo("LA", MimeTypePrefix.Application, "application/octet-stream"),
                    new MediaFileInfo("GPX", MimeTypePrefix.Application, "application/gpx+xml"),
                    new MediaFileInfo("SHOW", MimeTypePrefix.Application, "application/hshow"),
                    new MediaFileInfo("SHOW", MimeTypePrefix.Application, "application/x-hshow"),
                    new MediaFileInfo("XLSB", MimeTypePrefix.Application, "application/vnd.ms-excel.sheet.binary.macroenabled.12"),
                    new MediaFileInfo("XLSB", MimeTypePrefix.Application, "application/vnd.ms-excel.sheet.binary.macroEnabled.12"),
                    new MediaFileInfo("XLTM", MimeTypePrefix.Application, "application/vnd.ms-excel.template.macroenabled.12"),
                    new MediaFileInfo("XLTM", MimeTypePrefix.Application, "application/vnd.ms-excel.template.macroEnabled.12"),
                    new MediaFileInfo("CELL", MimeTypePrefix.Application, "application/haansoftcell"),
                    new MediaFileInfo("CELL", MimeTypePrefix.Application, "application/hancomcell"),
                    new MediaFileInfo("CELL", MimeTypePrefix.Application, "application/hcell"),
                    new MediaFileInfo("CELL", MimeTypePrefix.Application, "application/vnd.hancom.hcell"),
                    new MediaFileInfo("HCDT", MimeTypePrefix.Application, "application/haansofthcdt"),
                    new MediaFileInfo("HCDT", MimeTypePrefix.Application, "application/hancomhcdt"),
                    new MediaFileInfo("PRN", MimeTypePrefix.Text, "text/space-separated-values"),
                    new MediaFileInfo("TSV", MimeTypePrefix.Text, "text/tab-separated-values"),

                    new MediaFileInfo("RAF", MimeTypePrefix.Image, "image/x-fuji-raf"),
                    new MediaFileInfo("ORF", MimeTypePrefix.Image, "image/x-olympus-orf"),
                    new MediaFileInfo("ERF", MimeTypePrefix.Image, "image/x-raw-epson"),
                    new MediaFileInfo("FFF", MimeTypePrefix.Image, "image/x-fff"),
                    new MediaFileInfo("CRW", MimeTypePrefix.Image, "image/x-canon-crw"),
                    new MediaFileInfo("CR2", MimeTypePrefix.Image, "image/x-canon-cr2"),
                    new MediaFileInfo("CR3", MimeTypePrefix.Image, "image/x-canon-cr3"),
                    new MediaFileInfo("DNG", MimeTypePrefix.Image, "image/x-adobe-dng"),
                    new MediaFileInfo("MEF", MimeTypePrefix.Image, "image/x-mef"),
                    new MediaFileInfo("MOS", MimeTypePrefix.Image, "image/x-raw-leaf"),
                    new MediaFileInfo("PXN", MimeTypePrefix.Image, "image/x-pxn"),
                    new MediaFileInfo("SRW", MimeTypePrefix.Image, "image/x-quavilor-srw"),
                    new MediaFileInfo("PTX", MimeTypePrefix.Image, "image/x-ptx"),
                    new MediaFileInfo("PEF", MimeTypePrefix.Image, "image/x-pef"),
                    new MediaFileInfo("RW2", MimeTypePrefix.Image, "image/x-panasonic-rw2"),
                    new MediaFileInfo("BAY", MimeTypePrefix.Image, "image/x-bay"),
                    new MediaFileInfo("TIF", MimeTypePrefix.Image, "image/tiff"),
                    new MediaFileInfo("K25", MimeTypePrefix.Image, "image/x-k25"),
                    new MediaFileInfo("KDC", MimeTypePrefix.Image, "image/x-kdc"),
                    new MediaFileInfo("DCS", MimeTypePrefix.Image, "image/x-dcs"),
                    new MediaFileInfo("DCR", MimeTypePrefix.Image, "image/x-dcr"),
                    new MediaFileInfo("DRF", MimeTypePrefix.Image, "image/x-drf"),
                    new MediaFileInfo("ARW", MimeTypePrefix.Image, "image/x-sony-arw"),
                    new MediaFileInfo("SRF", MimeTypePrefix.Image, "image/x-sony-srf"),
                    new MediaFileInfo("SR2", MimeTypePrefix.Image, "image/x-sony-sr2"),
                    new MediaFileInfo("CAP", MimeTypePrefix.Image, "image/x-cap"),
                    new MediaFileInfo("IIQ", MimeTypePrefix.Image, "image/x-iiq"),
                    new MediaFileInfo("MRW", MimeTypePrefix.Image, "image/x-minolta-mrw"),
                    new MediaFileInfo("X3F", MimeTypePrefix.Image, "image/x-sigma-x3f"),
                    new MediaFileInfo("R3D", MimeTypePrefix.Image, "image/x-r3d"),
                    new MediaFileInfo("NEF", MimeTypePrefix.Image, "image/x-nikon-nef"),
                    new MediaFileInfo("NRW", MimeTypePrefix.Image, "image/x-nrw")
                };
            }
        }

        /// <summary>
        /// Maps an extension to its broad category. The input must have no dot: "mp3" and "MP3"
        /// both match, but ".mp3" finds no row.
        /// </summary>
        public static MimeTypePrefix GetMimeType(string extension)
        {
            // Upper-casing uses the invariant culture, and a null extension throws. Rows such as "MP4_A"
            // or "3GP_A" only match input that literally contains the underscore suffix, so a real
            // ".mp4" file resolves to Video.
            var mediaFileInfo = MediaFileInfoMap.FirstOrDefault((m) => m.Extension == extension.ToUpperInvariant());
            // FirstOrDefault stops at the first equal row, or yields null when none matches. The
            // upper-casing sits inside the lambda, so it runs again for each row tested until a
            // match. Example: "jpeg" becomes "JPEG", passes over the "JPG" row and matches the
            // "JPEG" row, giving Image. An empty string matches no row and falls through to the
            // default below.
            if (mediaFileInfo != null)
            {
                // Only the category of the first match is returned. For example, "bmp" stops at
                // the first BMP row and gives Image, and "scc" gives Application, whichever SCC
                // row is found.
                return mediaFileInfo.MimeType;
            }

            // Unknown extensions default to Application, so every Is*File check below returns
            // false for them.
            return MimeTypePrefix.Application;
        }

        /// <summary>
        /// 이미지, 비디오 또는 오디오인지 리턴한다.
        /// </summary>
        public static bool IsMediaFile(string extension)
        {
            // Text and Message types, e.g. TXT or EML, are not counted as media.
            var mimeType = GetMimeType(extension);

            // Only the three media categories return true; every other category falls through to
            // false.
            switch (mimeType)
            {
                // Stacked case labels share the single return below. C# permits this only because
                // no statements sit between the labels.
                case MimeTypePrefix.Image:
                // Video counts as media here, so "mkv", "ts" and "webm" all return true, as does
                // SM4 from the miscellaneous rows.
                case MimeTypePrefix.Video:
                // Audio includes the playlist rows M3U and PLS and the MIDI-style ringtone rows,
                // so those also return true from this method.
                case MimeTypePrefix.Audio:
                    // Example: "CR2" maps to Image and returns true here, while "pdf" maps to
                    // Application and skips every label.
                    return true;
            }

            // Reached for Application, Text, Message and any other category, and also for unknown
            // extensions, because GetMimeType turns those into Application. For example, "eml" is
            // Message and "csv" is Text, and both return false.
            return false;
        }

        /// <summary>
        /// 오디오이거나 비디오인지 리턴한다.
        /// </summary>
        public static bool IsVideoOrAudioFile(string extension)
        {
            // 한 번만 검사하여 결과 리턴
            var mimeType = GetMimeType(extension);

            // Playlist rows M3U and PLS are classed as Audio, so they count here; WPL is
            // Application and does not.
            return (mimeType == MimeTypePrefix.Audio || mimeType == MimeTypePrefix.Video);
        }

        /// <summary>
        /// 이미지이거나 비디오인지 리턴한다.
        /// </summary>
        public static bool IsVideoOrImageFile(string extension)
        {
            // 한 번만 검사하여 결과 리턴
            var mimeType = GetMimeType(extension);

            // RAW camera formats such as CR2 or NEF, and SVG, are classed as Image and count here.
            // SM4 counts as Video.
            return (mimeType == MimeTypePrefix.Image || mimeType == MimeTypePrefix.Video);
        }

        /// <summary>
        /// 오디오 파일인지 리턴한다.
        /// </summary>
        public static bool IsAudioFile(string extension)
        {
            // Includes MIDI-family, ringtone and playlist rows classed as Audio. "MP4" itself is
            // Video, so it returns false here.
            return GetMimeType(extension) == MimeTypePrefix.Audio;
        }

        /// <summary>
        /// 비디오 파일인지 리턴한다.
        /// </summary>
        public static bool IsVideoFile(string extension)
        {
            // SDP sits among the video rows but is classed as Application, so it returns false.
            var mimeType = GetMimeType(extension);

            // Example: "m2ts" maps to Video and returns true. "mp3" maps to Audio and returns
            // false, and "ogg" is also false because its row is Audio.
            return (mimeType == MimeTypePrefix.Video);
        }

        /// <summary>
        /// 이미지 파일인지 리턴한다.
        /// </summary>
        public static bool IsImageFile(string extension)
        {
            // Only rows classed as Image match; "TIFF" has no row, so only "TIF" returns true.
            var mimeType = GetMimeType(extension);

            // Example: "svg" and "nef" both map to Image and return true. "dcf" maps to
            // Application and returns false. "heic" has no row, so it gets the Application default
            // and also returns false.
            return (mimeType == MimeTypePrefix.Image);
        }
    }
}

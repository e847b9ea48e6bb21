/* Stand-in for the MATLAB-compiled jitter filter library (Agilent.Infiniium.AppFW.ApplyJitterFilter.dll)
 * that RalroTra.MatLabJitterFilter P/Invokes: peak-to-peak and AC RMS of a jitter record, raw and high-pass filtered.
 *
 * mxArray handles use the layout of MatlabCSharp.cs (stubs/Matlab): a 16-byte header
 * { int32 magic 0x4D584152, int32 kind (1 double, 2 char), int64 count } followed by the doubles or the
 * NUL-terminated UTF-8 string. Output arrays are allocated here with malloc (or, when the caller passes
 * back an output array of an earlier call, written in place).
 *
 * mlfApplyJitterFilter(nargout, &pp, &ppFiltered, &acRms, &acRmsFiltered,
 *                      XInc, Data, NumActual, FilterType, PlotsToGenerate, FilePath)
 *   Data       jitter record (period or TIE values, seconds); the first NumActual values are used
 *   XInc       spacing of the record's samples, seconds
 *   FilterType the high-pass corner (case ignored):
 *                "FILTER_5K_HP", "5K_HP", "0", "5kHz"    5 kHz
 *                "FILTER_32K_HP", "32K_HP", "1", "32kHz" 32 kHz
 *                "<number>[k|M][Hz]", e.g. "12.5kHz"     that corner
 *                "NONE"                                  no filtering (filtered results = raw results)
 *              The filter is the first-order IIR high-pass of CUSTHPFilterJitterWfm (bilinear transform):
 *                K = tan(pi * fc * XInc), a = (1 - K) / (1 + K), b = (1 + a) / 2,
 *                y[0] = 0, y[n] = b * (x[n] - x[n-1]) + a * y[n-1]
 *              (at XInc = 8 ns this gives that step's coefficients for 5 kHz and 32 kHz).
 *   PlotsToGenerate > 0: the filtered record is written to FilePath as CSV lines "time,value".
 *   pp = max - min; acRms = RMS about the mean (divide by N); the *Filtered values are the same of y.
 * Errors (not initialized, bad arguments, unknown filter type, corner at or above Nyquist, file not
 * writable) print "ApplyJitterFilter: <reason>" on stderr and set every requested output to NULL.
 */
#include <ctype.h>
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define PI 3.14159265358979323846

#define MX_MAGIC 0x4D584152
#define MX_KIND_DOUBLE 1
#define MX_KIND_CHAR 2

#define EXPORT __attribute__((visibility("default")))

typedef struct
{
    int32_t magic;
    int32_t kind;
    int64_t count;
} MxHeader;

typedef struct
{
    double peakToPeak;
    double acRms;
} JitterStats;

static int gInitializeCount = 0;
static char gError[512];

static void setError(const char *format, const char *detail)
{
    snprintf(gError, sizeof gError, format, detail);
}

static const MxHeader *checkArray(const void *array, int32_t kind, const char *name)
{
    const MxHeader *header = (const MxHeader *)array;
    if (header == NULL || header->magic != MX_MAGIC || header->kind != kind || header->count < 0)
    {
        setError(kind == MX_KIND_DOUBLE ? "%s is not a double mxArray" : "%s is not a string mxArray", name);
        return NULL;
    }
    return header;
}

static int readScalar(const void *array, const char *name, double *value)
{
    const MxHeader *header = checkArray(array, MX_KIND_DOUBLE, name);
    if (header == NULL)
    {
        return 0;
    }
    if (header->count < 1)
    {
        setError("%s is empty", name);
        return 0;
    }
    *value = *(const double *)(header + 1);
    return 1;
}

static const char *readString(const void *array, const char *name)
{
    const MxHeader *header = checkArray(array, MX_KIND_CHAR, name);
    return header == NULL ? NULL : (const char *)(header + 1);
}

static void *newScalar(void *previous, double value)
{
    MxHeader *header = (MxHeader *)previous;
    if (header == NULL || header->magic != MX_MAGIC || header->kind != MX_KIND_DOUBLE || header->count < 1)
    {
        header = (MxHeader *)malloc(sizeof(MxHeader) + sizeof(double));
        if (header == NULL)
        {
            return NULL;
        }
        header->magic = MX_MAGIC;
        header->kind = MX_KIND_DOUBLE;
        header->count = 1;
    }
    *(double *)(header + 1) = value;
    return header;
}

/* Parses the filter type into a corner frequency in Hz; 0 = no filtering. Returns 0 when not understood. */
static int parseFilterType(const char *text, double *corner)
{
    char upper[128];
    size_t length = 0;
    const char *start = text;
    char *end;
    double value;

    while (*start != '\0' && isspace((unsigned char)*start))
    {
        start++;
    }
    while (start[length] != '\0' && length + 1 < sizeof upper)
    {
        upper[length] = (char)toupper((unsigned char)start[length]);
        length++;
    }
    if (start[length] != '\0')
    {
        return 0;
    }
    while (length > 0 && isspace((unsigned char)upper[length - 1]))
    {
        length--;
    }
    upper[length] = '\0';

    if (strcmp(upper, "NONE") == 0)
    {
        *corner = 0.0;
        return 1;
    }
    if (strcmp(upper, "0") == 0)
    {
        *corner = 5e3;
        return 1;
    }
    if (strcmp(upper, "1") == 0)
    {
        *corner = 32e3;
        return 1;
    }

    /* "FILTER_5K_HP", "5K_HP", "5kHz", "12.5 kHz", "5000" */
    start = upper;
    if (strncmp(start, "FILTER_", 7) == 0)
    {
        start += 7;
    }
    if (length >= 3 && strcmp(upper + length - 3, "_HP") == 0)
    {
        upper[length - 3] = '\0';
        length -= 3;
    }
    else if (length >= 2 && strcmp(upper + length - 2, "HZ") == 0)
    {
        upper[length - 2] = '\0';
        length -= 2;
    }
    if (!isdigit((unsigned char)*start) && *start != '.')
    {
        return 0;
    }
    value = strtod(start, &end);
    while (*end == ' ')
    {
        end++;
    }
    if (*end == 'K')
    {
        value *= 1e3;
        end++;
    }
    else if (*end == 'M')
    {
        value *= 1e6;
        end++;
    }
    if (*end != '\0' || !(value > 0.0) || !isfinite(value))
    {
        return 0;
    }
    *corner = value;
    return 1;
}

static JitterStats computeStats(const double *data, size_t n)
{
    JitterStats stats;
    double minimum = data[0];
    double maximum = data[0];
    double sum = 0.0;
    double mean;
    double squares = 0.0;
    size_t i;

    for (i = 0; i < n; i++)
    {
        if (data[i] < minimum)
        {
            minimum = data[i];
        }
        if (data[i] > maximum)
        {
            maximum = data[i];
        }
        sum += data[i];
    }
    mean = sum / (double)n;
    for (i = 0; i < n; i++)
    {
        double deviation = data[i] - mean;
        squares += deviation * deviation;
    }
    stats.peakToPeak = maximum - minimum;
    stats.acRms = sqrt(squares / (double)n);
    return stats;
}

static void highPass(const double *input, double *output, size_t n, double corner, double xInc)
{
    double k = tan(PI * corner * xInc);
    double a = (1.0 - k) / (1.0 + k);
    double b = (1.0 + a) / 2.0;
    size_t i;

    output[0] = 0.0;
    for (i = 1; i < n; i++)
    {
        output[i] = b * (input[i] - input[i - 1]) + a * output[i - 1];
    }
}

static int writeCsv(const char *path, const double *data, size_t n, double xInc)
{
    FILE *file;
    size_t i;

    if (path == NULL || path[0] == '\0')
    {
        setError("%s", "PlotsToGenerate > 0 but FilePath is empty");
        return 0;
    }
    file = fopen(path, "w");
    if (file == NULL)
    {
        setError("cannot write %s", path);
        return 0;
    }
    fprintf(file, "Time (s),Filtered jitter (s)\n");
    for (i = 0; i < n; i++)
    {
        fprintf(file, "%.17g,%.17g\n", (double)i * xInc, data[i]);
    }
    if (fclose(file) != 0)
    {
        setError("cannot write %s", path);
        return 0;
    }
    return 1;
}

/* Does the work; returns 0 with gError set on failure. results: pp, ppFiltered, acRms, acRmsFiltered. */
static int applyJitterFilter(double results[4], void *inXInc, void *inData, void *inNumActual, void *inFilterType,
                             void *inPlotsToGenerate, void *inFilePath)
{
    double xInc;
    double numActual;
    double plots;
    double corner;
    const char *filterType;
    const char *filePath;
    const MxHeader *dataHeader;
    const double *data;
    double *filtered;
    size_t n;
    JitterStats raw;
    JitterStats after;

    if (gInitializeCount <= 0)
    {
        setError("%s", "ApplyJitterFilterInitialize has not been called");
        return 0;
    }
    if (!readScalar(inXInc, "InXInc", &xInc) || !readScalar(inNumActual, "InNumActual", &numActual)
        || !readScalar(inPlotsToGenerate, "InPlotsToGenerate", &plots))
    {
        return 0;
    }
    filterType = readString(inFilterType, "InFilterType");
    filePath = readString(inFilePath, "InFilePath");
    dataHeader = checkArray(inData, MX_KIND_DOUBLE, "InData");
    if (filterType == NULL || filePath == NULL || dataHeader == NULL)
    {
        return 0;
    }
    if (!(xInc > 0.0) || !isfinite(xInc))
    {
        setError("%s", "InXInc must be a positive time step");
        return 0;
    }
    if (!(numActual >= 1.0) || numActual != floor(numActual) || numActual > (double)dataHeader->count)
    {
        setError("%s", "InNumActual must be a whole number between 1 and the length of InData");
        return 0;
    }
    if (!parseFilterType(filterType, &corner))
    {
        setError("unknown filter type \"%s\"", filterType);
        return 0;
    }
    if (corner >= 0.5 / xInc)
    {
        setError("filter type \"%s\" puts the corner at or above the Nyquist frequency", filterType);
        return 0;
    }

    n = (size_t)numActual;
    data = (const double *)(dataHeader + 1);
    filtered = (double *)malloc(n * sizeof(double));
    if (filtered == NULL)
    {
        setError("%s", "out of memory");
        return 0;
    }
    if (corner > 0.0)
    {
        highPass(data, filtered, n, corner, xInc);
    }
    else
    {
        memcpy(filtered, data, n * sizeof(double));
    }

    raw = computeStats(data, n);
    after = computeStats(filtered, n);
    if (plots > 0.0 && !writeCsv(filePath, filtered, n, xInc))
    {
        free(filtered);
        return 0;
    }
    free(filtered);

    results[0] = raw.peakToPeak;
    results[1] = after.peakToPeak;
    results[2] = raw.acRms;
    results[3] = after.acRms;
    return 1;
}

EXPORT void ApplyJitterFilterInitialize(void)
{
    gInitializeCount++;
}

EXPORT void ApplyJitterFilterTerminate(void)
{
    if (gInitializeCount > 0)
    {
        gInitializeCount--;
    }
}

EXPORT void mlfApplyJitterFilter(int nargout, void **pOutPp, void **pOutPpFiltered, void **pOutAcRms,
                                 void **pOutAcRmsFiltered, void *inXInc, void *inData, void *inNumActual,
                                 void *inFilterType, void *inPlotsToGenerate, void *inFilePath)
{
    void **outputs[4];
    double results[4];
    int ok;
    int i;

    outputs[0] = pOutPp;
    outputs[1] = pOutPpFiltered;
    outputs[2] = pOutAcRms;
    outputs[3] = pOutAcRmsFiltered;

    ok = applyJitterFilter(results, inXInc, inData, inNumActual, inFilterType, inPlotsToGenerate, inFilePath);
    if (!ok)
    {
        fprintf(stderr, "ApplyJitterFilter: %s\n", gError);
    }
    for (i = 0; i < 4 && i < nargout; i++)
    {
        if (outputs[i] != NULL)
        {
            *outputs[i] = ok ? newScalar(*outputs[i], results[i]) : NULL;
        }
    }
}

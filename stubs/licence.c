/* Stand-in for the native licence library: it grants no licence, whatever it is asked. */
#include <stdio.h>
#include <stdlib.h>

/* Writes the zero-terminated UTF-16 text as UTF-8 into out; returns the bytes written. */
static size_t utf16_to_utf8(const unsigned short *in, char *out)
{
    size_t n = 0;
    for (; *in; in++)
    {
        unsigned int c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (*++in - 0xDC00);
        }
        if (c < 0x80)
        {
            out[n++] = c;
        }
        else if (c < 0x800)
        {
            out[n++] = 0xC0 | c >> 6;
            out[n++] = 0x80 | (c & 0x3F);
        }
        else if (c < 0x10000)
        {
            out[n++] = 0xE0 | c >> 12;
            out[n++] = 0x80 | (c >> 6 & 0x3F);
            out[n++] = 0x80 | (c & 0x3F);
        }
        else
        {
            out[n++] = 0xF0 | c >> 18;
            out[n++] = 0x80 | (c >> 12 & 0x3F);
            out[n++] = 0x80 | (c >> 6 & 0x3F);
            out[n++] = 0x80 | (c & 0x3F);
        }
    }
    out[n] = 0;
    return n;
}

static size_t utf16_length(const unsigned short *in)
{
    size_t n = 0;
    while (in[n])
    {
        n++;
    }
    return n;
}

char *Csharp_CheckUserLicense(const unsigned short *userName, const unsigned short *companyName, int producttype)
{
    if (producttype != 1 && producttype != 3 && producttype != 5 && producttype != 6)
    {
        char *error = malloc(48);
        snprintf(error, 48, "product type error: %d", producttype);
        return error;
    }
    /* Each UTF-16 unit gives at most three bytes of UTF-8. */
    char *user = malloc(3 * utf16_length(userName) + 1);
    char *company = malloc(3 * utf16_length(companyName) + 1);
    size_t size = utf16_to_utf8(userName, user) + utf16_to_utf8(companyName, company) + 64;
    char *answer = malloc(size);
    snprintf(answer, size, "no license: %s of %s for product type %d", user, company, producttype);
    free(user);
    free(company);
    return answer;
}

void FreeMem(char *buffer)
{
    free(buffer);
}

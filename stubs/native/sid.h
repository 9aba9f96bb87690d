/* Security identifiers (SIDs) for the advapi32 and Firewallapi stand-ins: conversion between the
   binary form (revision, sub-authority count, 6-byte big-endian authority, 32-bit sub-authorities)
   and the "S-1-15-2-..." text form. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SID_MAX_SUB_AUTHORITIES 15
#define SID_MAX_SIZE (8 + 4 * SID_MAX_SUB_AUTHORITIES)
#define SID_TEXT_MAX 192

/* Writes the binary SID of text into sid (SID_MAX_SIZE bytes); returns its length, or 0 when the
   text is not a SID. */
static inline size_t sid_from_text(const char *text, uint8_t *sid)
{
    const char *start;
    char *end;
    unsigned long long authority;
    uint32_t sub;
    int count = 0;
    int i;

    if (strncmp(text, "S-", 2) != 0)
        return 0;
    start = text + 2;
    sid[0] = (uint8_t)strtoul(start, &end, 10);
    if (end == start || *end != '-')
        return 0;
    start = end + 1;
    authority = strtoull(start, &end, 10);
    if (end == start)
        return 0;
    for (i = 0; i < 6; i++)
        sid[2 + i] = (uint8_t)(authority >> (8 * (5 - i)));
    while (*end == '-' && count < SID_MAX_SUB_AUTHORITIES) {
        start = end + 1;
        sub = (uint32_t)strtoul(start, &end, 10);
        if (end == start)
            return 0;
        memcpy(sid + 8 + 4 * count, &sub, 4);
        count++;
    }
    if (*end != '\0')
        return 0;
    sid[1] = (uint8_t)count;
    return 8 + 4 * count;
}

/* Writes the text form of the binary SID into text (SID_TEXT_MAX bytes). */
static inline void sid_to_text(const uint8_t *sid, char *text)
{
    unsigned long long authority = 0;
    uint32_t sub;
    int length;
    int i;

    for (i = 0; i < 6; i++)
        authority = (authority << 8) | sid[2 + i];
    length = sprintf(text, "S-%u-%llu", sid[0], authority);
    for (i = 0; i < sid[1]; i++) {
        memcpy(&sub, sid + 8 + 4 * i, 4);
        length += sprintf(text + length, "-%u", sub);
    }
}

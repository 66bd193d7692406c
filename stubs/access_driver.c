/* Stand-in for the Microsoft Access ODBC driver, which doesn't exist here. Registered in
 * unixODBC as "Microsoft Access Driver (*.mdb)" and linked to the MariaDB ODBC driver, which
 * serves every call that this file doesn't define. A stand-in .mdb file holds one line: the
 * MariaDB ODBC connection string of the database that stands for it. Uid and Pwd of the Access
 * string are ignored. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <sql.h>
#include <sqlext.h>

/* The connection whose stand-in file couldn't be read, and the message for it. */
static SQLHDBC failed_dbc;
static char failed_msg[1200];

static int widen(const char *from, SQLWCHAR *to, int max)
{
    int i = 0;
    for (; from[i] && i < max - 1; i++)
        to[i] = (unsigned char)from[i];
    if (max > 0)
        to[i] = 0;
    return i;
}

SQLRETURN SQL_API SQLDriverConnectW(SQLHDBC hdbc, SQLHWND hwnd, SQLWCHAR *in, SQLSMALLINT inLen,
                                    SQLWCHAR *out, SQLSMALLINT outMax, SQLSMALLINT *outLen,
                                    SQLUSMALLINT completion)
{
    SQLRETURN (*next)(SQLHDBC, SQLHWND, SQLWCHAR *, SQLSMALLINT, SQLWCHAR *, SQLSMALLINT,
                      SQLSMALLINT *, SQLUSMALLINT) = dlsym(RTLD_NEXT, "SQLDriverConnectW");
    char access[1024], line[1024] = "", path[1024] = "";
    SQLWCHAR wide[1024];
    int i;
    FILE *file;

    failed_dbc = NULL;
    for (i = 0; i < (int)sizeof access - 1 && (inLen == SQL_NTS ? in[i] != 0 : i < inLen); i++)
        access[i] = (char)in[i];
    access[i] = 0;
    for (char *part = strtok(access, ";"); part; part = strtok(NULL, ";"))
        if (strncasecmp(part, "Dbq=", 4) == 0)
            snprintf(path, sizeof path, "%s", part + 4);

    file = fopen(path, "r");
    if (!file || !fgets(line, sizeof line, file)) {
        snprintf(failed_msg, sizeof failed_msg, "Could not read the database file '%s'.", path);
        failed_dbc = hdbc;
        if (file)
            fclose(file);
        return SQL_ERROR;
    }
    fclose(file);
    line[strcspn(line, "\r\n")] = 0;
    widen(line, wide, 1024);
    return next(hdbc, hwnd, wide, SQL_NTS, out, outMax, outLen, SQL_DRIVER_NOPROMPT);
}

/* unixODBC reads a failed connection's errors with SQLErrorW, one record a call: the message of
 * a file that couldn't be read is the one record of its connection; all else goes to MariaDB's. */
SQLRETURN SQL_API SQLErrorW(SQLHENV henv, SQLHDBC hdbc, SQLHSTMT hstmt, SQLWCHAR *state,
                            SQLINTEGER *native, SQLWCHAR *msg, SQLSMALLINT msgMax,
                            SQLSMALLINT *msgLen)
{
    SQLRETURN (*next)(SQLHENV, SQLHDBC, SQLHSTMT, SQLWCHAR *, SQLINTEGER *, SQLWCHAR *,
                      SQLSMALLINT, SQLSMALLINT *) = dlsym(RTLD_NEXT, "SQLErrorW");

    if (hstmt != NULL || hdbc == NULL || hdbc != failed_dbc)
        return next(henv, hdbc, hstmt, state, native, msg, msgMax, msgLen);
    if (!failed_msg[0])
        return SQL_NO_DATA;
    if (state)
        widen("08001", state, 6);
    if (native)
        *native = 0;
    if (msg)
        widen(failed_msg, msg, msgMax);
    if (msgLen)
        *msgLen = strlen(failed_msg);
    failed_msg[0] = 0;
    return SQL_SUCCESS;
}

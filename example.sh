#!/usr/bin/env bash
# The README's example: builds, starts Firebird and the SQL Server stand-in with the sample master
# data of client GDI01, creates the sample GDI database, transfers document R A 1001 into ZATLAS
# and shows the rows written and BELEG.KZATLAS. The stand-in stops at the end; its file stays.
set -e
cd "$(dirname "$0")"
dir=/tmp/garravia-example
mkdir -p $dir && chmod 777 $dir && rm -f $dir/gdi.fdb
dotnet build GARRAVIA.sln --nologo -v q
pid=$(stubs/servers.sh $dir/zatlas.sqlite stubs/zatlas-sample.sql)
trap 'kill $pid' EXIT
. /etc/firebird/3.0/SYSDBA.password
echo "CREATE DATABASE '127.0.0.1:$dir/gdi.fdb' USER 'SYSDBA' PASSWORD '$ISC_PASSWORD';" | isql-fb -q
isql-fb -q -user SYSDBA -password "$ISC_PASSWORD" -i stubs/gdi.sql 127.0.0.1:$dir/gdi.fdb

mono GARRAVIA.CS.ZATLAS.SST.GDI/bin/Debug/net48/GARRAVIA.CS.ZATLAS.SST.GDI.exe GDI01 R A 1001 "$ISC_PASSWORD" SYSDBA $dir/gdi.fdb 3050 127.0.0.1

sqlite3 -header -column $dir/zatlas.sqlite \
    "SELECT IDENT_ReferenzVorsystem_Kopf, KOPF_AnzahlPositionen, KOPF_GesamtRohmasse, KOPF_GV_Rechnungspreis, KOPF_Empfaenger_Name, KOPF_Empfaenger_Ort, KOPF_Empfaenger_Land FROM ZATLAS_ExpDatKopf" \
    "SELECT IDENT_ReferenzVorsystem_Ware, WARE_Warennummer_KN8, WARE_Warenbezeichnung, WARE_Eigenmasse, AUSSENHANDELSSTATISKTIK_Menge, AUSSENHANDELSSTATISKTIK_Wert FROM ZATLAS_ExpDatWare"
echo "SELECT BELEGTYP, BELEGART, BELEGNR, KZATLAS FROM BELEG;" | isql-fb -q -user SYSDBA -password "$ISC_PASSWORD" 127.0.0.1:$dir/gdi.fdb

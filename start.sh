#!/bin/sh
# Builds GalsaRio and the stand-ins from stubs/, starts the web service stand-in, then GalsaRio with the given arguments.
set -e
cd "$(dirname "$0")"
dotnet build src -o out/app -v q -nologo
dotnet build stubs/WebView2Setup -o out/app -v q -nologo
dotnet build stubs/WebService -o out/webservice -v q -nologo
(cd out && exec dotnet webservice/WebService.dll) &
webService=$!
trap 'kill $webService' EXIT
mono out/app/GalsaRio.exe "$@"

#!/usr/bin/env bash
# Starts the content server's stand-in (http://127.0.0.1:5071) and the webview's stand-in, which
# serves the app at http://127.0.0.1:5070/ over the data folder .data/; Ctrl+C stops both.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build stubs/WebViewHost/WebViewHost.csproj -nologo -v q
dotnet build stubs/ContentServer/ContentServer.csproj -nologo -v q
dotnet stubs/ContentServer/bin/Debug/net10.0/ContentServer.dll --urls http://127.0.0.1:5071 &
content=$!
trap 'kill $content' EXIT
echo "Synevan Bible: http://127.0.0.1:5070/"
dotnet stubs/WebViewHost/bin/Debug/net10.0/WebViewHost.dll --urls http://127.0.0.1:5070 --DataFolder "$PWD/.data"

#!/usr/bin/env bash
# Builds and starts the back end on 127.0.0.1 (PORT, default 8081), calls each job over HTTP as a client
# would, stops what it started and prints "N passed, N failed"; exits 1 when a check fails.
set -u
cd "$(dirname "$0")/.."
export PORT=${PORT:-8081} FASTCGI_PORT=${FASTCGI_PORT:-9001}
base=http://127.0.0.1:$PORT
log=$(mktemp)
./start > "$log" 2>&1 &
server=$!
trap 'kill $server; wait $server; rm -f "$log"' EXIT
for _ in $(seq 120); do curl -sf -o /dev/null "$base/Service.svc/" && break; sleep 1; done
passed=0 failed=0

call() { response=$(curl -s -w '\n%{http_code}' "$@"); status=${response##*$'\n'}; }
# The texts of every element named $1, joined by '|'.
field() { grep -o "<$1[ >][^<]*" <<< "$response" | sed 's/.*>//' | paste -sd'|'; }
expect() {
  if [ "$2" = "$3" ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1: got '$2', want '$3'"; fi
}
soap() {
  call -H 'Content-Type: text/xml; charset=utf-8' -H 'SOAPAction: "http://tempuri.org/GetCustomers"' "$base/WebService.asmx" \
    -d '<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body>'"<GetCustomers xmlns=\"http://tempuri.org/\"><intPage>$1</intPage><intRecordsPerPage>$2</intRecordsPerPage></GetCustomers></soap:Body></soap:Envelope>"
}

soap 2 3
expect "SOAP GetCustomers page 2 at 3 per page" \
  "$status $(field CustomerID) $(field TotalPages) $(field CurrentPage) $(field RecordsPerPage)" "200 3|4|5 334 2 3"

soap 1 0
expect "SOAP GetCustomers at 0 per page fails" "$status $(grep -c DivideByZeroException <<< "$response")" "500 1"

call "$base/Service.svc/SampleCustomerData?\$skip=3&\$top=2"
expect "OData feed with \$skip=3&\$top=2" "$status $(field d:CustomerID) $(field title) $(field d:CustomerName)" \
  "200 3|4 SampleCustomerData|FirstName3 LastName3|FirstName4 LastName4 FirstName3 LastName3|FirstName4 LastName4"

call "$base/Service.svc/SampleCustomerData"
expect "OData unpaged set over MaxResultsPerCollection fails" "$status $(grep -c '<entry' <<< "$response")" "400 0"

[ "$failed" -eq 0 ] || cat "$log"
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
